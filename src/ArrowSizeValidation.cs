/*
 * Checks that a property value parses as a Size with non-negative width and height, using the Size
 * type converter; on failure it returns one of two shared error results, choosing the
 * comma-specific message when the trimmed text has no comma.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;

namespace Console {
    [AttributeUsage(AttributeTargets.Property)]
    class ArrowSizeValidation
        : ValidationAttribute {

        /// <summary>
        /// Both results are static, created on the first failure that needs them and then reused by
        /// every instance.
        /// </summary>
        private static ValidationResult _result;
        private static ValidationResult _resultNeedsComma;

        protected override ValidationResult IsValid(object o, ValidationContext ctx) {

            bool bNeedsComma = false;

            try {

                string str = "";

                if (o != null) {
                    str = o.ToString().Trim();
                }

                // Null, empty or whitespace-only input skips parsing and gets the general message.
                if (!string.IsNullOrEmpty(str)) {
                    if (!str.Contains(",")) {
                        bNeedsComma = true;
                    }

                    // Converts the original object, not the trimmed text; conversion errors land
                    // in the catch, so "3,-1" and unparsable text both fall through to the error
                    // results.
                    System.Drawing.Size sz = (System.Drawing.Size)TypeDescriptor.GetConverter(typeof(System.Drawing.Size)).ConvertFrom(o);

                    if (sz.Width >= 0 && sz.Height >= 0) {
                        return ValidationResult.Success;
                    }
                }
            } catch (Exception) {
                // validation fails
            }

            if (_result == null) {
                _result = new ValidationResult(Shared.Resources.ArrowSize_Validation);
            }

            if (bNeedsComma && _resultNeedsComma == null) {
                _resultNeedsComma = new ValidationResult(Shared.Resources.ArrowSize_Validation_NeedsComma);
            }
            
            if (!bNeedsComma) {
                return _result;
            }else {
                return _resultNeedsComma;
            }
        }

        public override bool RequiresValidationContext => true;
    }
}
