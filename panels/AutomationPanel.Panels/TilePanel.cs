/*
 * Shows one bordered label, a tile, for each channel named in a comma-separated list. Setting
 * ChannelNames rebuilds the tiles together with one RealtimeValue per tile, kept in two lists
 * whose indexes match. On each cycle OnUpdateData refreshes every value, and OnUpdateUI then
 * writes the label, value and units into the tile at the same index. A tile whose value could not
 * be created shows its name between asterisks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Console.Shared;

namespace Console.Panels
{
    /// <summary>
    /// The default panel: one tile per channel showing its label, value and units.
    /// </summary>
    [ConsolePanel]
    [DisplayName("Tile Panel")]
    public class TilePanel : ConsolePanelBase
    {
        private string _ChannelNames = "";
        private readonly List<RealtimeValue> _Values = new List<RealtimeValue>();
        private readonly List<Label> _Tiles = new List<Label>();
        private readonly FlowLayoutPanel _TileArea = new FlowLayoutPanel();

        public TilePanel()
        {
            Size = new Size(300, 150);
            _TileArea.Dock = DockStyle.Fill;
            _TileArea.AutoScroll = true;
            Controls.Add(_TileArea);
        }

        /// <summary>The channels shown, separated by commas.</summary>
        [
        ConsoleBrowsable(true, false),
        CategoryLocalized(typeof(Resources), "CATEGORY_DATA"),
        DisplayName("Channels"),
        Description("The channels shown, one tile each, separated by commas."),
        AutomationEnabled
        ]
        public string ChannelNames
        {
            get { return _ChannelNames; }
            set
            {
                // Null becomes "" so that Split in CreateTiles and OnUpdateUI always has a string
                // to work on.
                _ChannelNames = value ?? "";
                CreateTiles();
                IsDirty = true;
                NotifyPropertyChanged("ChannelNames");
            }
        }

        private void CreateTiles()
        {
            // Disposing a tile also takes it out of _TileArea, so no stale tile stays on screen.
            foreach (Label tile in _Tiles)
                tile.Dispose();
            _Tiles.Clear();
            _Values.Clear();
            // Blank entries are skipped: " A, ,B " gives tiles A and B only. Duplicate names give
            // two tiles. The same Split/Trim/Where chain in OnUpdateUI relies on this exact
            // filtering to map index i back to a name.
            foreach (string name in _ChannelNames.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                Label tile = new Label
                {
                    Size = new Size(130, 56),
                    BorderStyle = BorderStyle.FixedSingle,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Margin = new Padding(4),
                    Text = name
                };
                _TileArea.Controls.Add(tile);
                _Tiles.Add(tile);
                _Values.Add(RealtimeValue.Create(name));
            }
        }

        public override void OnUpdateData()
        {
            foreach (RealtimeValue rv in _Values)
                rv?.OnUpdateData();
        }

        public override void OnUpdateUI()
        {
            for (int i = 0; i < _Tiles.Count; i++)
            {
                RealtimeValue rv = _Values[i];
                // The name is rebuilt from _ChannelNames with the same filter as CreateTiles, so
                // element i is the name of tile i.
                string text = rv == null ? "***" + _ChannelNames.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ElementAt(i) + "***"
                                         : rv.Label + Environment.NewLine + (rv.IsBigInt ? rv.GetValueBigInt(false) : rv.Value) + " " + rv.Units;
                // Text is assigned only when it differs, so an unchanged tile is not redrawn on
                // every update.
                if (_Tiles[i].Text != text)
                    _Tiles[i].Text = text;
            }
        }
    }
}
