/*
 * Helpers that read and write object properties as XML child elements or attributes. Each read
 * takes a default whose runtime type chooses the conversion, and that default is returned when the
 * node or item is missing. Fonts, colors and sizes go through invariant converters; reads also
 * parse enums and cell positions, and everything else uses Convert.ChangeType or ToString.
 * SaveFormBounds and RestoreFormBounds use these helpers to keep a form's position in a Position
 * element.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Drawing;
using System.Resources;
using System.Linq;

namespace Console.Shared
{
   public static class Xml
   {
      internal static ColorConverter cc = new ColorConverter();
      internal static FontConverter fc = new FontConverter();
      internal static SizeConverter sc = new SizeConverter();

      /// <summary>
      /// Walks XPath one '/'-separated step at a time and skips empty steps. When reading, a
      /// missing step returns null. When writing, the missing element is created, so "a/b" under an
      /// empty root builds root/a/b.
      /// </summary>
      public static XmlNode CreateSelectNode(bool Read, XmlNode Root, string XPath)
      {
         if (Root == null) { return null; }
         string[] Path = XPath.Split('/');
         for (int i = 0; i < Path.Length; i++)
         {
            if (!string.IsNullOrEmpty(Path[i]))
            {
               XmlNode newRoot = Root.SelectSingleNode(Path[i]);
               if (newRoot == null)
               {
                  if (Read) { return null; }
                  newRoot = Root.OwnerDocument.CreateElement(Path[i]);
                  Root.AppendChild(newRoot);
               }
               Root = newRoot;
            }
         }
         return Root;
      }

      public static void ReadWritePropertyElement<T>(bool Read, XmlNode node, object obj, string PropName, T Default)
      {
         // The property is looked up by name on the runtime type, and an unknown name is skipped
         // silently. The type of Default selects the read conversion.
         PropertyInfo prop = obj.GetType().GetProperty(PropName);
         if (null == prop) { return; }
         if (Read)
         {
            prop.SetValue(obj, ReadChildElement(node, PropName, Default), null);
         }
         else
         {
            WriteChildElement(node, PropName, prop.GetValue(obj, null));
         }
      }

      public static void ReadWriteAttribute<T>(bool Read, XmlNode node, object obj, string PropName, T Default)
      {
         PropertyInfo prop = obj.GetType().GetProperty(PropName);
         if (null == prop) { return; }
         if (Read)
         {
            prop.SetValue(obj, ReadAttribute(node, PropName, Default), null);
         }
         else
         {
            WriteAttribute(node, PropName, prop.GetValue(obj, null));
         }
      }

      /// <summary>
      /// Stored as Yes or No. On read, any text other than Yes, ignoring case, gives false, and a
      /// missing attribute gives Default. The property must exist and be a bool.
      /// </summary>
      public static void ReadWriteAttributeBoolYesNo(bool Read, XmlNode node, object obj, string PropName, bool Default)
      {
         string strYes = "Yes";
         string strNo = "No";
         PropertyInfo prop = obj.GetType().GetProperty(PropName);
         if (Read)
         {
            string sVal = ReadAttribute(node, PropName, Default ? strYes : strNo);
            prop.SetValue(obj, string.Compare(sVal, strYes, true) == 0, null);
         }
         else
         {
            bool bVal = (bool)prop.GetValue(obj, null);
            WriteAttribute(node, PropName, bVal ? strYes : strNo);
         }
      }

      /// <summary>
      /// Parses "col,row" text, so "2,3" gives column 2, row 3. Text without a comma gives Default,
      /// and parts that are not numbers throw from int.Parse.
      /// </summary>
      public static object TableLayoutPanelCellPosition_FromString<T>(string sText, T Default)
      {
         string[] arVals = sText.Split(',');
         if (arVals.Length <= 1) { return Default; }
         int nCol = int.Parse(arVals[0]);
         int nRow = int.Parse(arVals[1]);
         return new TableLayoutPanelCellPosition(nCol, nRow);
      }
      public static T ReadChildElement<T>(XmlNode node, string Name, T Default)
      {
         XmlNode child = null;
         if (node != null)
         {
            child = node.SelectSingleNode(Name);
         }
         if (child == null) { return Default; }
         return ReadText(child.InnerText, Default);
      }

      public static T ReadAttribute<T>(XmlNode node, string Name, T Default)
      {
         if (node == null) { return Default; }
         XmlNode child = node.Attributes.GetNamedItem(Name);
         if (child == null) { return Default; }
         return ReadText(child.Value, Default);
      }

      public static T ReadText<T>(string Text, T Default)
      {
         // Default must not be null, since its runtime type picks the conversion. Enum names parse
         // ignoring case and fall back to Default on any error; the other conversions can throw on
         // bad text.
         if (Default.GetType().IsEnum)
         {
            try
            {
               return (T)Enum.Parse(Default.GetType(), Text, true);
            }
            catch (Exception) { };
            return Default;
         }

         if (Default is Font) { return (T)fc.ConvertFromInvariantString(Text); }
         if (Default is Color) { return (T)cc.ConvertFromInvariantString(Text); }
         if (Default is TableLayoutPanelCellPosition) { return (T)TableLayoutPanelCellPosition_FromString(Text, Default); }
         if (Default is Size) { return (T)sc.ConvertFromInvariantString(Text); }
         return (T)Convert.ChangeType(Text, Default.GetType());
      }

      /// <summary>
      /// Removes every node under node that matches Name; any error, including a null node, is
      /// swallowed.
      /// </summary>
      public static void RemoveChildElement(XmlNode node, string Name)
      {
         try
         {
            foreach (XmlNode child in node.SelectNodes(Name))
            {
               child.ParentNode.RemoveChild(child);
            }
         }
         catch (Exception) { }
      }

      public static void WriteChildElement<T>(XmlNode node, string Name, T value)
      {
         // The first matching child is reused, so repeated writes update a single element instead
         // of adding duplicates.
         XmlNode child = node.SelectSingleNode(Name);
         if (child == null)
         {
            child = node.OwnerDocument.CreateElement(Name);
            node.AppendChild(child);
         }
         WriteNode(child, value);
      }

      public static void WriteNode<T>(XmlNode child, T value)
      {
         if (value is Font)
         {
            child.InnerText = fc.ConvertToInvariantString(value);
         }
         else if (value is Color)
         {
            child.InnerText = cc.ConvertToInvariantString(value);
         }
         else if (value is Size)
         {
            child.InnerText = sc.ConvertToInvariantString(value);
         }
         else
         {
            // Null is written as empty text; any other value is written with ToString.
            child.InnerText = (value == null) ? "" : value.ToString();
         }
      }

      public static void WriteAttribute<T>(XmlNode node, string Name, T value)
      {
         XmlAttribute child = node.Attributes.GetNamedItem(Name) as XmlAttribute;
         if (child == null)
         {
            child = node.OwnerDocument.CreateAttribute(Name);
            node.Attributes.Append(child);
         }

         WriteNode(child, value);
      }

      public static void WriteAttributeBoolYesNo(XmlNode node, string Name, bool value)
      {
         WriteAttribute(node, Name, value ? "Yes" : "No");
      }

      public static XmlNode SaveFormBounds(DevExpress.XtraEditors.XtraForm f, XmlDocument doc)
      {
         XmlNode posNode = doc.CreateElement("Position");
         // A minimized or maximized form stores RestoreBounds, its normal-state rectangle, rather
         // than its current bounds.
         Rectangle r = (f.WindowState == FormWindowState.Minimized || f.WindowState == FormWindowState.Maximized) ? f.RestoreBounds : f.DesktopBounds;
         Xml.ReadWritePropertyElement(false, posNode, r, "X", -1);
         Xml.ReadWritePropertyElement(false, posNode, r, "Y", -1);
         Xml.ReadWritePropertyElement(false, posNode, r, "Width", -1);
         Xml.ReadWritePropertyElement(false, posNode, r, "Height", -1);
         // A maximized form is marked by an empty Maximized element.
         if (f.WindowState == FormWindowState.Maximized) { posNode.AppendChild(doc.CreateElement("Maximized")); }
         return posNode;
      }

      public static void RestoreFormBounds(XmlNode e, out Rectangle Position, out bool bMaximized, bool bKeepBelowTop = true)
      {
         bMaximized = false;
         Position = new Rectangle(0, 0, 0, 0);

         if (e == null) { return; }

         Position.X = Xml.ReadChildElement(e, "X", -1);
         Position.Y = Xml.ReadChildElement(e, "Y", -1);
         // With bKeepBelowTop, a negative Y becomes 0 (for example -8 becomes 0), while a negative
         // X is kept as it is.
         if (Position.Y < 0 && bKeepBelowTop) { Position.Y = 0; }
         Position.Width = Xml.ReadChildElement(e, "Width", -1);
         Position.Height = Xml.ReadChildElement(e, "Height", -1);
         XmlNode MaximizedNode = e.SelectSingleNode("Maximized");
         bMaximized = (MaximizedNode != null);
         // An empty Maximized element counts as true. One with text is parsed as a bool, so
         // <Maximized>false</Maximized> gives false.
         if (bMaximized && !string.IsNullOrEmpty(MaximizedNode.InnerText)) { bMaximized = Xml.ReadChildElement(e, "Maximized", false); }
      }

      public static void RestoreFormBounds(DevExpress.XtraEditors.XtraForm f, XmlNode e)
      {
         if (e == null) { return; }
         bool bMaximized;
         Rectangle Position;
         RestoreFormBounds(e, out Position, out bMaximized);
         // The bounds are set before the window state, so a form restored as maximized returns to
         // the stored rectangle when un-maximized. Missing elements come through as -1.
         f.SetDesktopBounds(Position.X, Position.Y, Position.Width, Position.Height);
         if (bMaximized) { f.WindowState = FormWindowState.Maximized; }
      }
   }
}
