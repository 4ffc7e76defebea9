/*
 * Copies an object using the first strategy that applies. An object implementing IXmlNodeSerialize
 * is written into a scratch XML element and read back into a new instance; otherwise its own
 * ICloneable.Clone is used; otherwise its fields are copied one by one through FormatterServices.
 * The field copy creates the new object without running any constructor and copies field values
 * directly, so the copy and the source point to the same referenced objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Console.Shared
{
   public static class Clonable
   {
      /// <summary>
      /// The constructor arguments in args are used only on the XML path, where they go to
      /// Activator.CreateInstance; the other two paths ignore them.
      /// </summary>
      public static T Clone<T>(this T instance, Object[] args = null)
      {
         object clone;
         Type type = instance.GetType();

         // Xml Serialized object must have a default constructor
         IXmlNodeSerialize XMLAble = instance as IXmlNodeSerialize;
         if (XMLAble != null)
         {
            var doc = new XmlDocument();
            var node = doc.CreateElement("Properties");
            // Passing false writes the instance's state into node. The same node is then read back
            // into the new instance with true, so both calls must agree on the layout they use.
            XMLAble.ReadWrite(false, node);

            if (args == null)
            {
               clone = Activator.CreateInstance(type);
            }
            else
            {
               clone = Activator.CreateInstance(type, args);
            }
            XMLAble = clone as IXmlNodeSerialize;
            XMLAble.ReadWrite(true, node);
            return (T)clone;
         }

         if (instance is ICloneable)
         {
            return (T)((ICloneable)instance).Clone();
         }

         // If it has the [Serializable] attribute, we take its serializable members & clone them
         List<MemberInfo> serializable = new List<MemberInfo>();

         // Without [Serializable], the loop walks from the type up to, but not including, Object
         // and collects every instance field. DeclaredOnly returns only one class level per query,
         // so private fields of base classes are gathered too.
         if (type.GetCustomAttributes(typeof(SerializableAttribute), false).Length == 0)
         {
            // If it isnt, I'll assume its acceptable to blindly copy the fields also 
            MemberInfo[] fields;
            for (Type Ptype = type; Ptype != typeof(Object); Ptype = Ptype.BaseType)
            {
               const BindingFlags FlagsNoProperties = BindingFlags.Public
                                                     | BindingFlags.NonPublic
                                                     | BindingFlags.DeclaredOnly
                                                     | BindingFlags.Instance;
               fields = Ptype.GetFields(FlagsNoProperties);
               serializable.AddRange(fields);
            }
         }
         else
         {
            serializable.AddRange(FormatterServices.GetSerializableMembers(instance.GetType()));
         }

         clone = FormatterServices.GetUninitializedObject(instance.GetType());
         Object[] data = FormatterServices.GetObjectData(instance, serializable.ToArray());
         FormatterServices.PopulateObjectMembers(clone, serializable.ToArray(), data);

         return (T)clone;
      }
   }
}
