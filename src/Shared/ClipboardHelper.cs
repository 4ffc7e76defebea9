/*
 * Serialises items to one XML string, an Items root with an Item per object holding its type name
 * and a Properties node, and stores it under the given format either on the supplied data object
 * or on the system clipboard.
 */
using DevExpress.XtraTreeList;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Windows.Forms;
using System.Xml;

namespace Console.Shared
{
   public class ClipboardHelper
   {
      public static void CopyItems(string Format, List<IXmlNodeSerialize> Items, IDataObject o = null)
      {
         XmlDocument d = new XmlDocument();
         XmlNode Items_Root = d.CreateElement("Items");
         foreach (IXmlNodeSerialize Item in Items)
         {
            XmlNode ItemRoot = d.CreateElement("Item");

            // add item type
            XmlNode ItemType =d.CreateElement("ItemType");
            // The assembly-qualified name lets the type be resolved by name later.
            ItemType.InnerText = Item.GetType().AssemblyQualifiedName;
            ItemRoot.AppendChild(ItemType);

            // create item properties node and add them
            XmlNode ItemProperties= d.CreateElement("Properties");
            // The item is handed the Properties node through ReadWrite with false.
            Item.ReadWrite(false, ItemProperties);
            ItemRoot.AppendChild(ItemProperties);

            Items_Root.AppendChild(ItemRoot);
         }
         d.AppendChild(Items_Root);

         // With a data object, the XML goes only into it and the system clipboard is left
         // untouched.
         if (o != null)
         {
            o.SetData(Format, d.OuterXml);
            return;
         }
               
        ///   https://stackoverflow.com/questions/17318211/copying-and-pasting-within-c-sharp
        /// better  https://stackoverflow.com/questions/27276074/system-windows-forms-io-exception-requested-clipboard-operation-did-not-succee

         Clipboard.SetData(Format, d.OuterXml);
          
      }
      public static void CopyItem(string Format, IXmlNodeSerialize Item, IDataObject o = null)
      {
         List<IXmlNodeSerialize> Items = new List<IXmlNodeSerialize>();
         Items.Add(Item);
         CopyItems(Format, Items, o);
      }
   }
}
