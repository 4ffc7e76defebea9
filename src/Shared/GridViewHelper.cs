/*
 * GridView helpers for tab-separated text: HandleGridViewPaste writes clipboard text into cells
 * from the focused cell onward when Ctrl+V is pressed, and ExportToFile writes the visible columns
 * and data rows as tab-separated lines.
 */
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Console.Shared
{
   public class GridViewHelper
   {
      public static bool HandleGridViewPaste(object sender, KeyPressEventArgs e)
      {
         // if <ctrl+V>
         if (e.KeyChar == 0x16)
         {
            GridView gview = sender as GridView;
            if (gview != null && gview.GridControl.Enabled)  // only process if not readonly
            {
               // The key is marked handled for any Ctrl+V on an enabled grid, even when no cell is
               // focused and nothing is pasted.
               e.Handled = true;
               // Splitting on both CR and LF with empty entries removed treats CRLF as one break
               // but also drops blank lines.
               string[] lines = Clipboard.GetText().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
               int nRowHandle = gview.FocusedRowHandle;
               GridColumn gcol = gview.FocusedColumn;
               if (nRowHandle >= 0 && gcol != null)
               {
                  int nColStart = gcol.AbsoluteIndex;
                  //..for each line in the clipboard,       ..split the line to cells, using TAB as a separator
                  //                                          for each cell, try to advance the grid
                  foreach (string line in lines)
                  {
                     string[] arr = line.Split('\t');
                     int nC = nColStart;
                     foreach (string s in arr)
                     {
                        // AbsoluteIndex is used as the index into Columns; cells past the last
                        // column are dropped, e.g. three values starting at the second of three
                        // columns fill two.
                        gcol = gview.Columns[nC];
                        gview.SetRowCellValue(nRowHandle, gcol, s);
                        nC++;
                        if (nC >= gview.Columns.Count)
                        {
                           break;
                        }
                     }
                     // Each line targets the next row handle down from the focused row.
                     nRowHandle++;
                  }
               }
            }
         }
         return e.Handled;
      }

      public static bool ExportToFile(GridControl grid, string FilePath)
      {
         GridView gview = grid.MainView as GridView;
         if (gview == null) return false;



         // Encoding.Default is the system ANSI code page, not UTF-8.
         using (StreamWriter writer = new StreamWriter(FilePath, false, Encoding.Default))
         {
            string strLine = "";
            List<GridColumn> VisibleColms = new List<GridColumn>();
            bool HasSelectionCheckBox = false;
            // In check-box selection mode a leading column holds a selected marker, so every
            // visible column then needs a tab before it.
            if (gview.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect)
            {
               strLine = Resources.EXPORT_GRID_SELECTION;
               HasSelectionCheckBox = true;
            }

            foreach (GridColumn col in gview.Columns)
            {
               if (col.Visible)
               {
                  VisibleColms.Add(col);
                  if (HasSelectionCheckBox || VisibleColms.Count > 1) strLine += "\t";
                  // A column with its caption hidden still gets its tab, keeping the header
                  // aligned with the data.
                  if (col.OptionsColumn.ShowCaption)
                     strLine += col.Caption;
               }
            }

            strLine += "\r\n";
            writer.Write(strLine);

            for (int n = 0; n < gview.DataRowCount; n++)
            {
               strLine = "";
               // Rows are walked by visible index through GetRowHandle, and cells use display text
               // rather than raw values.
               int rh = gview.GetRowHandle(n);
               if (HasSelectionCheckBox)
               {
                  strLine = gview.IsRowSelected(rh) ? Resources.EXPORT_GRID_CHECKED : Resources.EXPORT_GRID_UNCHECKED;
               }
               for (int ncols = 0; ncols < VisibleColms.Count; ncols++)
               {
                  string val = gview.GetRowCellDisplayText(rh, VisibleColms[ncols]);
                  if (HasSelectionCheckBox || ncols > 0) strLine += "\t";
                  strLine += val;
               }
               strLine += "\r\n";
               writer.Write(strLine);

            }
         }
         return true;
      }
   }
}
