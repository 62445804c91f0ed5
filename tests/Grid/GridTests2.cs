/*
 * Tests the grid's richer features on a list of hosts: sorting, filtering, selection reports,
 * drop-down and editable drop-down cells, validation, settings returned by setters, IP and CIDR
 * cells, a child hierarchy, tooltips, context menus, drag and drop, and a change of UI language.
 * HostFactory supplies the columns and adapters, and records in Calls what the grid hands back, so
 * tests can check the order of those calls. Each instance's constructor stores gamma with two
 * children, alpha and a locked beta. Show hosts a grid over that blob in a form, and Stored reads
 * back what was persisted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid;
using Xunit;

namespace Ncm.Utilities.Tests.Grid
{
    /// <summary>
    /// The caller's part: a host entry with a protocol key, an address, a network and child entries.
    /// </summary>
    internal sealed class HostItem : NcmGridItem
    {
        /// <summary>
        /// Backs Children. It is filled only through Add, which also sets each child's Parent and
        /// level.
        /// </summary>
        private readonly List<NcmGridItem> m_Children = new List<NcmGridItem>();

        public string Name { get; set; }

        public string Proto { get; set; }

        public string Address { get; set; }

        public string Network { get; set; }

        public string Service { get; set; }

        public bool Locked { get; set; }

        public override List<NcmGridItem> Children
        {
            get { return this.m_Children; }
        }

        public override bool Expanded { get; set; }

        public override NcmGridItem Parent { get; set; }

        public override int HierarchyLevel { get; set; }

        /// <summary>
        /// Sets each child's Parent and a level one deeper than this item's, then appends it.
        /// Returns this, so a parent and its children can be built in one expression.
        /// </summary>
        public HostItem Add(params HostItem[] children)
        {
            foreach (HostItem child in children)
            {
                child.Parent = this;
                child.HierarchyLevel = this.HierarchyLevel + 1;
                this.m_Children.Add(child);
            }

            return this;
        }

        /// <summary>
        /// When Locked is set, every member is read-only whatever its name.
        /// </summary>
        public override bool GetMemberReadOnly(string memberName)
        {
            return this.Locked;
        }

        /// <summary>
        /// Writes the six values, then the child count, then each child the same way, so the blob
        /// nests to any depth. Deserialize must read in exactly this order.
        /// </summary>
        public override void Serialize(BlobCreator creator)
        {
            creator.SerializeString(this.Name);
            creator.SerializeString(this.Proto);
            creator.SerializeString(this.Address);
            creator.SerializeString(this.Network);
            creator.SerializeString(this.Service);
            creator.SerializeBool(this.Locked);
            creator.SerializeInt(this.m_Children.Count);
            this.m_Children.ForEach(child => child.Serialize(creator));
        }

        /// <summary>
        /// Reads the values back, then as many children as the stored count. Each child goes
        /// through Add, so Parent and HierarchyLevel are rebuilt; a count of 0 or less adds no
        /// children.
        /// </summary>
        public override bool Deserialize(BlobCreator creator, int version)
        {
            this.Name = creator.DeSerializeString();
            this.Proto = creator.DeSerializeString();
            this.Address = creator.DeSerializeString();
            this.Network = creator.DeSerializeString();
            this.Service = creator.DeSerializeString();
            this.Locked = creator.DeSerializeBool();
            for (int count = creator.DeSerializeInt(); count > 0; count--)
            {
                HostItem child = new HostItem();
                child.Deserialize(creator, version);
                this.Add(child);
            }

            return true;
        }
    }

    /// <summary>
    /// The caller's factory: a sortable name, a protocol drop-down whose choices come as a cell
    /// setting, an editable service drop-down, an IP-string address and a CIDR network; it records
    /// what the grid hands it.
    /// </summary>
    internal sealed class HostFactory : NcmGridItemFactory
    {
        /// <summary>
        /// Set in CreateColumnDescriptions and passed to the adapters in GetPropertyContainer, so
        /// the columns must exist before adapters are built.
        /// </summary>
        private NcmGridColumnDescription m_Name;
        private NcmGridColumnDescription m_Proto;
        private NcmGridColumnDescription m_Address;
        private NcmGridColumnDescription m_Network;
        /// <summary>
        /// The rows handed to OnDragBegin, kept for OnDragDrop.
        /// </summary>
        private List<NcmGridItem> m_Dragged;

        /// <summary>
        /// Keys map to protocol texts and are inserted as 17, 6, 50. Sorting by hashtable order
        /// therefore gives UDP, TCP, ESP.
        /// </summary>
        public static ItemHashtable Protocols()
        {
            ItemHashtable protocols = new ItemHashtable();
            protocols.Add("17", "UDP");
            protocols.Add("6", "TCP");
            protocols.Add("50", "ESP");
            return protocols;
        }

        /// <summary>
        /// Each call the grid made into the factory, in order.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public bool Hierarchy { get; set; }

        public bool RowOriented { get; set; } = true;

        public bool SortNumerical { get; set; }

        public bool SortByValueOrder { get; set; }

        public string BlockedAddress { get; set; }

        /// <summary>
        /// When set, the Name setter returns its result as the settings the grid applies after the
        /// edit.
        /// </summary>
        public Func<string, List<NcmGridSetting>> SettingsForName { get; set; }

        public override string ItemName
        {
            get { return "Host"; }
        }

        public override int Version()
        {
            return 1;
        }

        public override NcmGridItem Default()
        {
            return new HostItem { Name = "new", Proto = "6", Address = "0.0.0.0", Network = "0.0.0.0/0" };
        }

        public override bool HierarchySupported()
        {
            return this.Hierarchy;
        }

        public override bool IsRowOriented()
        {
            return this.RowOriented;
        }

        public override bool SupportsDragAndDrop()
        {
            return true;
        }

        /// <summary>
        /// Records the selection source, so a row header click yields start RowHeader and then
        /// select RowHeader.
        /// </summary>
        public override void OnStartSelection(SelectEventArgs args, SelectionSource source)
        {
            this.Calls.Add("start " + source);
        }

        public override void OnSelection(SelectEventArgs args, SelectionSource source)
        {
            this.Calls.Add("select " + source);
        }

        public override void ProvideRowTooltip(NcmGridItem item, ToolTipInfoEventArgs args)
        {
            args.Text = "row " + ((HostItem)item).Name;
        }

        /// <summary>
        /// Records the item and column, then adds one Ping entry. The cast assumes the grid hands
        /// over a ContextMenuStrip.
        /// </summary>
        public override void EditContextMenu(IContextMenu contextMenu, NcmGridItem item, string columnIdentifier)
        {
            this.Calls.Add("menu " + ((HostItem)item).Name + " " + columnIdentifier);
            ((ContextMenuStrip)contextMenu).Items.Add("Ping");
        }

        public override void EditRowHeaderContextMenu(IContextMenu contextMenu, NcmGridItem item)
        {
            this.Calls.Add("row menu " + ((HostItem)item).Name);
        }

        public override void EditColumnHeaderContextMenu(IContextMenu contextMenu, string columnIdentifier)
        {
            this.Calls.Add("header menu " + columnIdentifier);
        }

        /// <summary>
        /// Records the dragged names and keeps the rows for the drop. The drag is refused when any
        /// of the rows is locked.
        /// </summary>
        public override bool OnDragBegin(BeginDragEventArgs args, List<NcmGridItem> selectedRows)
        {
            this.Calls.Add("drag " + string.Join(",", selectedRows.Cast<HostItem>().Select(item => item.Name)));
            this.m_Dragged = selectedRows;
            return selectedRows.Cast<HostItem>().All(item => !item.Locked);
        }

        /// <summary>
        /// A move is allowed only within the same grid and onto a row. A position with no row, or a
        /// drag from another grid, gets None.
        /// </summary>
        public override void OnDragOver(DragEventArgs args, NcmGridItem targetRow, string targetColumn, bool sameGrid)
        {
            args.Effect = sameGrid && targetRow != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Takes the dragged rows out first, so the target's index is found in the shortened list.
        /// It then inserts them after the target and commits. For example, dropping gamma on beta
        /// leaves alpha, beta; beta's index is 1, so gamma goes in at 2.
        /// </summary>
        public override void OnDragDrop(DragEventArgs args, NcmGridItem targetRow, string targetColumn, bool sameGrid)
        {
            this.Container.Data.RemoveAll(this.m_Dragged.Contains);
            this.Container.Data.InsertRange(this.Container.Data.IndexOf(targetRow) + 1, this.m_Dragged);
            this.Container.Commit(this);
        }

        public override NcmGridPropertyContainer GetPropertyContainer(NcmGridItem item, EventHandler<NcmGridPropertySetEventArgs> handler)
        {
            NcmGridPropertyContainer container = new NcmGridPropertyContainer(item);
            NcmGridDelegateAdapter name = new NcmGridDelegateAdapter(this.m_Name, item, i => ((HostItem)i).Name,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) =>
                {
                    ((HostItem)i).Name = (string)v;
                    // Whatever SettingsForName returns becomes the settings handed back to the
                    // grid. When no function is set, the settings are null.
                    s = this.SettingsForName?.Invoke((string)v);
                    return true;
                });
            // A name that is empty, null or not a string is an error, and the value is rejected.
            name.ValidatorDelegate = (value, context, culture, error, i) =>
            {
                error.ErrorState = string.IsNullOrEmpty(value as string) ? ErrorState.Error : ErrorState.NoError;
                return error.ErrorState == ErrorState.NoError;
            };
            NcmGridHashAdapter proto = new NcmGridHashAdapter(this.m_Proto, item, i => ((HostItem)i).Proto,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((HostItem)i).Proto = (string)v; return true; });
            // Supplies the protocol choices as a cell setting for the Proto column when the
            // adapter is set up. The Proto column itself lists no items.
            proto.InitConditionals = (NcmGridItem i, ref List<NcmGridSetting> s) =>
            {
                s = new List<NcmGridSetting> { new NcmGridSetting("Proto", "NcmGrid_CellConfig_Hashtable", Protocols()) };
                return true;
            };
            // Service is a drop-down whose text can also be typed freely. Its choices come from
            // the column's list items.
            NcmGridHashDropDownEditAdapter service = new NcmGridHashDropDownEditAdapter(this.Column("Service"), item, i => ((HostItem)i).Service,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((HostItem)i).Service = (string)v; return true; });
            NcmGridDelegateAdapter address = new NcmGridDelegateAdapter(this.m_Address, item, i => ((HostItem)i).Address,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((HostItem)i).Address = (string)v; return true; });
            address.ValidatorDelegate = (value, context, culture, error, i) =>
            {
                // Only a value equal to BlockedAddress is rejected. While BlockedAddress is null,
                // a null value is the one rejected.
                error.ErrorState = Equals(value, this.BlockedAddress) ? ErrorState.Error : ErrorState.NoError;
                return error.ErrorState == ErrorState.NoError;
            };
            NcmGridDelegateAdapter network = new NcmGridDelegateAdapter(this.m_Network, item, i => ((HostItem)i).Network,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((HostItem)i).Network = (string)v; return true; });
            foreach (NcmGridPropertyAdapter adapter in new NcmGridPropertyAdapter[] { name, proto, service, address, network })
            {
                container.Add(adapter);
            }

            container.PropertyChanged += handler;
            return container;
        }

        protected override void CreateColumnDescriptions()
        {
            // The header text comes from HostTexts in the current UI language, so the column
            // identifier is Host or Rechner. Names sort by ordinal comparison.
            this.m_Name = new NcmGridColumnDescription { MultiLanguageHeader = new MultiLanguageString("Name", typeof(HostTexts)), Sortable = true };
            this.m_Name.CompareMethod = (a, b) => string.CompareOrdinal(((HostItem)a).Name, ((HostItem)b).Name);
            // Sets the tooltip text, for example Host of alpha. The assigned text is never null,
            // so the method always reports a tooltip.
            this.m_Name.ProvideTooltip = (column, item, args) => (args.Text = column + " of " + ((HostItem)item).Name) != null;
            this.m_Name.SetStyleString();
            // The two sort flags are copied as the column is built, so changing them on the
            // factory afterwards does not reach an existing column.
            this.m_Proto = new NcmGridColumnDescription { Header = "Proto", SortDropDownNumerical = this.SortNumerical, SortDropDownByHashtableOrder = this.SortByValueOrder };
            this.m_Proto.SetStyleDropDown();
            NcmGridColumnDescription service = new NcmGridColumnDescription { Header = "Service" };
            service.SetStyleDropDownEdit();
            // The editor shows HTTP and HTTPS and stores 80 or 443, as the editable drop-down test
            // confirms.
            service.AddListItem("HTTP", "80");
            service.AddListItem("HTTPS", "443");
            this.m_Address = new NcmGridColumnDescription { Header = "Address" };
            this.m_Address.SetStyleIpString();
            this.m_Network = new NcmGridColumnDescription { Header = "Network" };
            this.m_Network.SetStyleCidr();
            // Added in the same order as the adapters and the five-entry width arrays in the
            // tests.
            this.ColumnDescs.AddRange(new[] { this.m_Name, this.m_Proto, service, this.m_Address, this.m_Network });
        }
    }

    /// <summary>
    /// Texts of the caller's columns in the current UI language.
    /// </summary>
    internal static class HostTexts
    {
        public static string Name
        {
            // Returns Rechner under a German UI culture and Host otherwise. The value is read each
            // time a header is built.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "Rechner" : "Host"; }
        }
    }

    public class GridTests2 : IDisposable
    {
        private const string s_Blob = "Hosts";

        private readonly WorkingContext m_Context = new WorkingContext();
        private readonly Form m_Form = new Form { ClientSize = new System.Drawing.Size(700, 300) };
        private readonly IConfigObject m_ConfigObject;
        private NcmGridContainer m_Container;
        private IGridController m_Controller;

        public GridTests2()
        {
            this.m_ConfigObject = GridTestHost.NewConfigObject(this.m_Context, s_Blob);
            NcmGridContainer seed = new NcmGridContainer(this.m_ConfigObject, s_Blob, new HostFactory());
            // gamma carries two children. The CIDR test expects its /40 prefix to be shown as /32,
            // and beta holds an address range instead of a single address.
            seed.Add(new HostItem { Name = "gamma", Proto = "6", Address = "10.0.0.1", Network = "10.0.0.0/40" }
                .Add(new HostItem { Name = "gamma-1", Proto = "17", Address = "10.0.0.2" }, new HostItem { Name = "gamma-2", Proto = "50", Address = "10.0.0.3" }));
            seed.Add(new HostItem { Name = "alpha", Proto = "17", Address = "10.0.0.1", Network = "fe80::1/64" });
            seed.Add(new HostItem { Name = "beta", Proto = "50", Address = "10.0.0.0-10.0.0.9", Locked = true });
            seed.WriteToConfigObject();
        }

        public void Dispose()
        {
            this.m_Form.Dispose();
        }

        [Fact]
        public void J24_HeaderClicksSortAFilterHidesRowsSelectionIsReadAndClearedWidthsComeBack()
        {
            HostFactory factory = new HostFactory();
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);

            // Row -1 clicks the column header. The first click sorts ascending, the second
            // descending, and the third restores the stored order gamma, alpha, beta.
            grid.ClickCell(-1, "Host");
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, Names(grid));
            Assert.Equal(ColumnSortOrder.Ascending, grid.ColumnHeader.Columns["Host"].SortOrder);
            grid.ClickCell(-1, "Host");
            Assert.Equal(new[] { "gamma", "beta", "alpha" }, Names(grid));
            grid.ClickCell(-1, "Host");
            Assert.Equal(new[] { "gamma", "alpha", "beta" }, Names(grid));

            // After Refresh, a filter hides every item it returns false for. Setting the filter to
            // null removes it.
            this.m_Controller.SetFilter(new List<Func<NcmGridItem, bool>> { item => ((HostItem)item).Name != "alpha" });
            this.m_Controller.Refresh();
            Assert.Equal(new[] { "gamma", "beta" }, Names(grid));
            this.m_Controller.SetFilter(null);
            this.m_Controller.Refresh();

            // Selects every item except the first. The selection that factory.Select reports then
            // holds alpha and beta.
            this.m_Controller.SelectItems(this.m_Container.Data.Skip(1), false);
            Assert.Equal(new[] { "alpha", "beta" }, factory.Select().SelectedItems.Cast<HostItem>().Select(item => item.Name));
            this.m_Controller.ClearSelection();
            Assert.Empty(factory.Select().SelectedItems);

            this.m_Controller.SetColumnWidths(new[] { 150, 60, 70, 120, 200 });
            // A list of two widths for five columns leaves the earlier widths in place, both in
            // the controller and on the columns.
            this.m_Controller.SetColumnWidths(new[] { 1, 2 });
            Assert.Equal(new[] { 150, 60, 70, 120, 200 }, this.m_Controller.GetColumnWidths());
            Assert.Equal(new[] { 150, 60, 70, 120, 200 }, grid.Body.Columns.Select(column => column.Width));
        }

        [Fact]
        public void SelectionsReachTheFactoryWithTheirSourceAndTheQueryTellsRowsFromColumns()
        {
            HostFactory factory = new HostFactory();
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);

            // A null column clicks the row header, so the factory hears the RowHeader source.
            grid.ClickCell(1, null);
            Assert.Equal(new[] { "start RowHeader", "select RowHeader" }, factory.Calls);
            Assert.Equal(new[] { "alpha" }, factory.Select().SelectedItems.Cast<HostItem>().Select(item => item.Name));
            factory.Calls.Clear();
            grid.ClickCell(2, "Proto");
            Assert.Equal(new[] { "start Cell", "select Cell" }, factory.Calls);
            Assert.Equal(new[] { "beta" }, factory.Select().Rows.Content.Cast<HostItem>().Select(item => item.Name));
            // Clicking the header of row 3, past the three items, leaves beta as the selected
            // item.
            grid.ClickCell(3, null);
            Assert.Equal(new[] { "beta" }, factory.Select().SelectedItems.Cast<HostItem>().Select(item => item.Name));

            this.m_Form.Controls.Clear();
            // With RowOriented false, a column header click selects that column, and the query
            // reports no rows.
            HostFactory columns = new HostFactory { RowOriented = false };
            grid = this.Show(columns);
            grid.ClickCell(-1, "Address");
            Assert.Equal(new[] { "start ColumnHeader", "select ColumnHeader" }, columns.Calls);
            NcmGridSelectionQueryArgs query = columns.Select();
            Assert.Equal(new[] { "Address" }, query.Columns.Content);
            Assert.Empty(query.Rows.Content);
        }

        [Fact]
        public void ASelectionIsABlockByItsKnownItemsAndClearingDropsEveryForeignItem()
        {
            List<string> all = new List<string> { "a", "b", "c" };
            // With clearing off, the foreign x is kept, and a, c are not adjacent, so this is no
            // block. With clearing on, x is dropped. In the last case x, b, c clears to b, c,
            // which are adjacent and form a block.
            NcmGridSelection<string> kept = new NcmGridSelection<string>(new[] { "a", "c", "x" }, all, false);
            Assert.False(kept.IsBlock);
            Assert.True(kept.ContainsForeign);
            NcmGridSelection<string> cleared = new NcmGridSelection<string>(new[] { "a", "c", "x" }, all, true);
            Assert.Equal(new[] { "a", "c" }, cleared.Content);
            Assert.True(new NcmGridSelection<string>(new[] { "x", "b", "c" }, all, true).IsBlock);
        }

        /// <summary>
        /// Numerical sorting by key 6, 17, 50 gives TCP,UDP,ESP. Hashtable order keeps the
        /// insertion order 17, 6, 50, giving UDP,TCP,ESP. With neither flag the choices sort by
        /// text: ESP,TCP,UDP.
        /// </summary>
        [Theory]
        [InlineData(false, true, "UDP,TCP,ESP")]
        [InlineData(true, false, "TCP,UDP,ESP")]
        [InlineData(false, false, "ESP,TCP,UDP")]
        public void J25_ADropDownShowsTheTextOfItsKeyStoresTheKeyOfTheChosenTextAndSortsItsChoices(bool numerical, bool valueOrder, string choices)
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory { SortNumerical = numerical, SortByValueOrder = valueOrder });
            Assert.Equal("TCP", grid.GetDisplayText(0, "Proto"));

            ComboBox box = (ComboBox)grid.BeginEdit(0, "Proto");
            Assert.Equal(choices, string.Join(",", box.Items.Cast<object>()));
            Assert.Equal("TCP", box.Text);
            // Choosing UDP stores its key 17, and the cell then shows UDP.
            box.SelectedItem = box.Items.Cast<NamedValue>().Single(choice => choice.ToString() == "UDP");
            grid.EndEdit(true);

            Assert.Equal("17", this.Stored()[0].Proto);
            Assert.Equal("UDP", grid.GetDisplayText(0, "Proto"));
        }

        [Fact]
        public void ADropDownConvertsAKeyOrAMultiLanguageTextToTextAndShowsAnUnsetCellEmpty()
        {
            NcmGridColumnDescription column = new NcmGridColumnDescription { Header = "Proto" };
            column.SetStyleDropDown();
            column.AddListItem("TCP", "6");
            // No setter is given and the item's Proto is null, so PropertyValue stays null. After
            // the hashtable is replaced with key 6, the converter maps both the key and the text
            // itself to TCP.
            NcmGridHashAdapter adapter = new NcmGridHashAdapter(column, new HostItem(), i => ((HostItem)i).Proto, null);
            Assert.Null(adapter.PropertyValue);
            adapter.ReplaceHashtable(new ItemHashtable { { 6, new MultiLanguageString("TCP") } }, false);
            Assert.Equal("TCP", (string)adapter.TypeConverter.ConvertTo(6, typeof(string)));
            Assert.Equal("TCP", (string)adapter.TypeConverter.ConvertTo(new MultiLanguageString("TCP"), typeof(string)));
            Assert.Null(adapter.PropertyValue);
        }

        [Fact]
        public void AnEditableDropDownKeepsFreeTextAndARejectedValueSetsTheErrorState()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory());

            ComboBox box = (ComboBox)grid.BeginEdit(1, "Service");
            Assert.Equal(new[] { "HTTP", "HTTPS" }, box.Items.Cast<object>().Select(choice => choice.ToString()));
            // Picking HTTP stores its key 80. Clearing the selection and typing 8080 stores the
            // free text as it is.
            box.SelectedIndex = 0;
            grid.EndEdit(true);
            Assert.Equal("80", this.Stored()[1].Service);
            box = (ComboBox)grid.BeginEdit(1, "Service");
            box.SelectedIndex = -1;
            box.Text = "8080";
            grid.EndEdit(true);
            Assert.Equal("8080", this.Stored()[1].Service);

            // An empty name fails the validator, so the cell shows the error and the blob keeps
            // alpha. A valid name clears the error and is stored.
            grid.BeginEdit(1, "Host").Text = string.Empty;
            grid.EndEdit(true);
            Assert.Equal(ErrorState.Error, grid.GetCellError(1, "Host").ErrorState);
            Assert.Equal("alpha", this.Stored()[1].Name);
            grid.BeginEdit(1, "Host").Text = "delta";
            grid.EndEdit(true);
            Assert.Equal(ErrorState.NoError, grid.GetCellError(1, "Host").ErrorState);
            Assert.Equal("delta", this.Stored()[1].Name);
        }

        /// <summary>
        /// Rows 0 and 1 both hold the blocked 10.0.0.1. Each expected string is row 0's address
        /// error, then row 1's, then row 0's Proto text; a dash means the cell has no error object.
        /// </summary>
        [Theory]
        [InlineData("NcmGrid_CellRefresh", "Address", "Error,-,TCP")]
        [InlineData("NcmGrid_CellRefresh", null, "Error,-,TCP")]
        [InlineData("NcmGrid_RowsRefresh", "Host", "Error,Error,TCP")]
        [InlineData("NcmGrid_ColumnRefresh", "Address", "-,Error,TCP")]
        [InlineData("NcmGrid_CellConfig_Hashtable", "Proto", "-,-,tcp/6")]
        public void SettingsReturnedByASetterUpdateTheNamedCells(string setting, string? column, string expected)
        {
            HostFactory factory = new HostFactory { BlockedAddress = "10.0.0.1" };
            // Only the hashtable setting and the cell refresh on Address carry a value; the other
            // cases pass null.
            ItemHashtable value = setting == "NcmGrid_CellConfig_Hashtable" ? new ItemHashtable { { "6", "tcp/6" } }
                : column == "Address" && setting == "NcmGrid_CellRefresh" ? new ItemHashtable { { "a", "Address" } } : null;
            // A null column falls back to the Host column name.
            factory.SettingsForName = name => new List<NcmGridSetting> { new NcmGridSetting(column ?? "Host", setting, value) };
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);

            // Editing row 0's name runs the Name setter, which returns the test's setting to the
            // grid.
            grid.BeginEdit(0, "Host").Text = "gamma*";
            grid.EndEdit(true);

            Func<int, string> error = row => grid.GetCellError(row, "Address")?.ErrorState.ToString() ?? "-";
            Assert.Equal(expected, error(0) + "," + error(1) + "," + grid.GetDisplayText(0, "Proto"));
        }

        [Fact]
        public void J26_TheCidrPainterLaysOutIPv4AndIPv6AndSizesTheColumnToThem()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory());
            // Expected CIDR texts: IPv4 parts are split by padded dots and IPv6 is shown in upper
            // case. gamma's stored /40 appears as /32.
            string[] expected = { "10     .  0       .  0       .  0       /   32", "FE80  :  :  1        /  64     " };

            Assert.Equal(expected, new[] { grid.GetDisplayText(0, "Network"), grid.GetDisplayText(1, "Network") });
            // beta stores no network, so its cell has no text.
            Assert.Null(grid.GetDisplayText(2, "Network"));
            // A prefix beyond the 32-bit range leaves the shown text unchanged.
            grid.Body.GridData.GetObjectAttribute(grid.Body.GridData.RowFromIndex(0), "Network").PropertyAdapter.PropertyValue = "10.0.0.0/4294967296";
            Assert.Equal(expected[0], grid.GetDisplayText(0, "Network"));

            // Fitting the column makes its width the widest measured text plus 6 pixels.
            grid.FitColumnWidth("Network");
            using (System.Drawing.Graphics graphics = grid.CreateGraphics())
            {
                int widest = expected.Max(text => (int)Math.Ceiling(graphics.MeasureString(text, grid.Font).Width));
                Assert.Equal(widest + 6, grid.Body.Columns["Network"].Width);
            }
        }

        /// <summary>
        /// Row 1 is alpha with a single address; row 2 is beta with a range. A locked row opens
        /// read-only and keeps its stored value. A locked range is shown in a plain text box
        /// instead of the IP editor.
        /// </summary>
        [Theory]
        [InlineData(1, false, true, "10.0.0.1")]
        [InlineData(1, true, true, "10.0.0.1")]
        [InlineData(2, true, false, "10.0.0.0-10.0.0.9")]
        [InlineData(2, false, true, "10.0.0.0-10.0.0.9")]
        public void TheIpStringEditorEditsWithTheIpEditorAndShowsAReadOnlyNonAddressAsPlainText(int row, bool locked, bool ipEditor, string text)
        {
            // Writes Locked before Show, so the container that the grid opens reads it.
            this.WriteLocked(row, locked);
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory());

            Control editor = grid.BeginEdit(row, "Address");
            Assert.Equal(ipEditor, editor is IPAddressBox);
            Assert.Equal(locked, ((TextBoxBase)editor).ReadOnly);
            Assert.Equal(text, editor.Text);

            editor.Text = "10.0.0.7";
            grid.EndEdit(true);
            Assert.Equal(locked ? text : "10.0.0.7", this.Stored()[row].Address);
        }

        [Fact]
        public void J27_AnItemWithChildrenExpandsAndCollapsesInTheView()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory { Hierarchy = true });
            IViewData data = grid.Body.GridData;
            Assert.Equal("Host", data.HierarchyColumn);
            Assert.Equal(ExpanderState.Collapsed, data.GetExpanderState(data.RowFromIndex(0)));

            // Expanding gamma lists its two children right after it, at level 1, each showing its
            // own protocol text.
            grid.ClickExpander(0);
            Assert.Equal(new[] { "gamma", "gamma-1", "gamma-2", "alpha", "beta" }, Names(grid));
            Assert.Equal(ExpanderState.Expanded, data.GetExpanderState(data.RowFromIndex(0)));
            Assert.Equal(1, data.HierarchyLevel(data.RowFromIndex(2)));
            Assert.Equal("TCP,UDP,ESP", string.Join(",", Enumerable.Range(0, 3).Select(i => grid.GetDisplayText(i, "Proto"))));

            // Clicks the expander of row 1, a child with no children, then collapses gamma, which
            // hides both children again.
            grid.ClickExpander(1);
            grid.ClickExpander(0);
            Assert.Equal(new[] { "gamma", "alpha", "beta" }, Names(grid));
        }

        [Fact]
        public void TooltipAndContextMenuRequestsReachTheColumnAndTheFactory()
        {
            HostFactory factory = new HostFactory();
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);

            // These are the Host column's own tooltip, the factory's row tooltip for a row header,
            // and null for Proto, which provides no tooltip.
            Assert.Equal("Host of alpha", grid.RequestToolTip(1, "Host"));
            Assert.Equal("row alpha", grid.RequestToolTip(1, null));
            Assert.Null(grid.RequestToolTip(1, "Proto"));

            // The cell menu holds only the Ping entry that the factory added. The row header and
            // column header menus show up only in the factory's record.
            Assert.Single(grid.RequestContextMenu(1, "Proto").Items);
            grid.RequestContextMenu(2, null);
            grid.RequestContextMenu(-1, "Address");
            Assert.Equal(new[] { "menu alpha Proto", "row menu beta", "header menu Address" }, factory.Calls);

            // A column's Caption becomes the header caption, under the Host identifier, of the
            // grid it configures.
            NcmGridColumnDescription column = new NcmGridColumnDescription { MultiLanguageHeader = new MultiLanguageString("Name", typeof(HostTexts)), Caption = "Name of the host" };
            using (Siemens.Automation.UI.Controls.Grid.Grid other = new Siemens.Automation.UI.Controls.Grid.Grid(this.m_Context))
            {
                column.ConfigGrid(other);
                Assert.Equal("Name of the host", other.ColumnHeader.CaptionItems["Host", 0].Content.Text);
            }
        }

        [Fact]
        public void DraggedRowsGoToTheFactoryWhichMayRefuseThemOrDropThemOnARow()
        {
            HostFactory factory = new HostFactory();
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);

            // Dragging the locked beta is refused: the factory records the attempt and the grid
            // returns no data object.
            Assert.Null(grid.BeginDragRows(2));
            grid.ClickCell(0, "Host");
            IDataObject dragged = grid.BeginDragRows(0);
            Assert.Equal(new[] { "drag beta", "start Cell", "select Cell", "drag gamma" }, factory.Calls);

            // Over row 1 the drag may move. Row 3, past the items, has no row, so the effect
            // becomes None.
            DragEventArgs over = new DragEventArgs(dragged, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            grid.DragOverCell(over, 1, "Host");
            Assert.Equal(DragDropEffects.Move, over.Effect);
            grid.DragOverCell(over, 3, null);
            Assert.Equal(DragDropEffects.None, over.Effect);

            // Dropping gamma on beta reorders both the view and the blob, because OnDragDrop
            // commits.
            grid.DropOnCell(new DragEventArgs(dragged, 0, 0, 0, DragDropEffects.All, DragDropEffects.Move), 2, "Host");
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, Names(grid));
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, this.Stored().Select(item => item.Name));
        }

        [Fact]
        public void AUiLanguageChangeRebuildsTheColumnsAndKeepsTheirWidths()
        {
            // Switching to German and setting the GUI language in the settings store rebuilds the
            // columns with their widths kept. The culture is restored in finally, yet the asserts
            // afterwards still see Rechner, so the rebuild happened during SetValue.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new HostFactory());
            this.m_Controller.SetColumnWidths(new[] { 150, 60, 70, 120, 200 });
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                ((SettingsStore)this.m_Context.DlcManager.Load("Siemens.Automation.CommonServices.SettingsService")).SetValue("_PREDEFINED/LANGUAGE/CURRENT_GUI_LANGUAGE", "de-DE");
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }

            Assert.Equal(new[] { "Rechner", "Proto", "Service", "Address", "Network" }, grid.Body.Columns.Select(column => column.Identifier));
            Assert.Equal(new[] { 150, 60, 70, 120, 200 }, grid.Body.Columns.Select(column => column.Width));
            Assert.Equal("alpha", grid.GetDisplayText(1, "Rechner"));
        }

        /// <summary>
        /// Opens a container over the blob and keeps both it and the controller for the test. It
        /// then hosts, shows, focuses and repaints the grid and pumps pending window messages.
        /// </summary>
        private Siemens.Automation.UI.Controls.Grid.Grid Show(HostFactory factory)
        {
            this.m_Container = new NcmGridContainer(this.m_ConfigObject, s_Blob, factory, true, true);
            this.m_Controller = Factory.CreateController(this.m_Container, this.m_Context);
            Control control = this.m_Controller.GetControl();
            control.Dock = DockStyle.Fill;
            this.m_Form.Controls.Add(control);
            this.m_Form.Show();
            control.Focus();
            control.Refresh();
            Application.DoEvents();
            return (Siemens.Automation.UI.Controls.Grid.Grid)control;
        }

        private HostItem[] Stored()
        {
            // A fresh container reads the hosts as they are stored in the blob right now.
            return new NcmGridContainer(this.m_ConfigObject, s_Blob, new HostFactory()).Data.Cast<HostItem>().ToArray();
        }

        /// <summary>
        /// Changes one stored row's Locked flag through its own container and writes it back to the
        /// blob.
        /// </summary>
        private void WriteLocked(int row, bool locked)
        {
            NcmGridContainer container = new NcmGridContainer(this.m_ConfigObject, s_Blob, new HostFactory());
            ((HostItem)container.Data[row]).Locked = locked;
            container.WriteToConfigObject();
        }

        private static string[] Names(Siemens.Automation.UI.Controls.Grid.Grid grid)
        {
            // Uses the first column's identifier, Host or Rechner, and reads that column's
            // displayed text in view order.
            string column = grid.Body.Columns[0].Identifier;
            return Enumerable.Range(0, grid.Body.GridData.RowCount).Select(i => grid.GetDisplayText(i, column)).ToArray();
        }
    }
}
