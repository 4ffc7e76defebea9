// Stand-in for Blue.Windows.StickyWindow (the "Sticky Windows" library by Corneliu Tusnea), written from the
// project's calls, not the library's code. The project only creates it when sticky windows are switched on (they
// are off, "deprecated"): it takes over the form's window and stores its settings; windows do not stick.

namespace Blue.Windows
{
    using System.Windows.Forms;

    public class StickyWindow : NativeWindow
    {
        public StickyWindow(Form form)
        {
            // the project makes it for a shown form; its window is taken over when there is one
            if (form.IsHandleCreated)
            {
                AssignHandle(form.Handle);
            }
        }

        /// <summary>
        /// Stored only; windows never stick, unlike the library.
        /// </summary>
        public int StickGap { get; set; } = 20;
        public bool StickOnResize { get; set; }
    }
}
