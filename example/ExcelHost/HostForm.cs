// 替身 Excel 宿主的主窗体：功能区（每个控件一个按钮，分割按钮与菜单带下拉项）、活动工作表网格、工作表选择、状态栏
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EltaVex;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Window that plays Excel for the add-in. It creates and starts ThisAddIn against the
    /// in-memory Excel.Application and turns every ribbon group into buttons. It shows the active
    /// worksheet in a virtual grid and polls the application on a timer to mirror what the add-in
    /// changed. Grid edits, grid selections and sheet choices go the other way, into the
    /// application, where they raise the same events the add-in would get from Excel.
    /// </summary>
    internal sealed class HostForm : Form
    {
        /// <summary>
        /// The grid shows only rows 1–300 and columns A–AN (Letters(40) gives "AN"). RefreshView
        /// does not mirror an application selection whose top-left cell lies outside this block.
        /// </summary>
        private const int GridRows = 300, GridCols = 40;
        private readonly Excel.Application _app;
        private IEntryPoint _addIn;
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
        /// <summary>
        /// In virtual mode the grid stores no values. Every painted cell is fetched through
        /// CellValueNeeded, and every committed edit goes out through CellValuePushed.
        /// </summary>
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            RowHeadersWidth = 60, SelectionMode = DataGridViewSelectionMode.CellSelect,
        };
        private readonly ComboBox _sheets = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly Label _status = new Label { AutoSize = true, Padding = new Padding(8, 6, 0, 0) };
        /// <summary>
        /// Nothing tells the form when the add-in writes cells, switches sheets or sets the status
        /// bar, so RefreshView reads that state back every 300 ms.
        /// </summary>
        private readonly Timer _refresh = new Timer { Interval = 300 };
        /// <summary>
        /// _syncing is true while RefreshView itself changes the combo box and the grid's current
        /// cell, so the handlers do not send those changes back to the application. _selectPending
        /// makes a burst of SelectionChanged events post only one SelectFromGrid.
        /// </summary>
        private bool _syncing, _selectPending;

        public HostForm(Excel.Application app)
        {
            _app = app;
            Text = "EltaVex — 替身 Excel";
            Size = new Size(1280, 800);
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            bottom.Controls.Add(new Label { Text = "工作表：", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            bottom.Controls.Add(_sheets);
            bottom.Controls.Add(_status);
            Controls.Add(_grid);
            Controls.Add(_ribbon);
            Controls.Add(bottom);

            _grid.ColumnCount = GridCols;
            for (int c = 0; c < GridCols; c++)
            {
                _grid.Columns[c].HeaderText = Letters(c + 1);
                _grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            _grid.RowCount = GridRows;
            // Grid indexes start at 0 and Excel's at 1, hence the +1 on both. Text gives the
            // formatted display string rather than the raw value, and with no worksheet active the
            // cell shows blank.
            _grid.CellValueNeeded += (s, e) => e.Value = Sheet == null ? null : (object)Sheet.Cells[e.RowIndex + 1, e.ColumnIndex + 1].Text;
            // An emptied cell is written as "", which Range.Value treats as clearing the cell. Any
            // exception from the add-in's SheetChange handler is shown by Guard instead of
            // escaping the grid.
            _grid.CellValuePushed += (s, e) => Guard(() => Sheet.Cells[e.RowIndex + 1, e.ColumnIndex + 1].Value = e.Value?.ToString() ?? "");
            // Virtual-mode rows carry no header text, so the row number (RowIndex + 1) is painted
            // by hand after each row.
            _grid.RowPostPaint += (s, e) => TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), _grid.Font,
                new Point(e.RowBounds.Left + 8, e.RowBounds.Top + 4), SystemColors.ControlText);
            // 网格点击时选区会经过中间状态（新旧单元格同时选中）：等选区稳定后再交给替身，与 Excel 一次点击一次事件相同
            _grid.SelectionChanged += (s, e) => { if (!_selectPending) { _selectPending = true; BeginInvoke(new Action(SelectFromGrid)); } };
            _sheets.SelectedIndexChanged += (s, e) =>
            {
                // When RefreshView selects the item, it already matches the active sheet, so
                // reacting would only activate that sheet again and raise its events.
                if (_syncing || _sheets.SelectedItem == null) return;
                Guard(() => ((Excel.Worksheet)_app.ActiveWorkbook.Worksheets[(string)_sheets.SelectedItem]).Activate());
            };
            _refresh.Tick += (s, e) => RefreshView();
            // Quit can be called from inside an add-in handler, so posting Close lets that handler
            // return before the form closes.
            _app.QuitRequested += (s, e) => BeginInvoke(new Action(Close));
        }

        /// <summary>
        /// Null when no workbook is open or when the active sheet is not a Worksheet.
        /// </summary>
        private Excel.Worksheet Sheet => _app.ActiveSheet as Excel.Worksheet;

        #region 外接程序的启动与关闭
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Hwnd is set before the add-in starts, so the add-in already sees this form's handle
            // as Excel's main window during its startup.
            _app.Hwnd = Handle.ToInt32();
            // If the add-in's startup throws, the error is reported and the form still opens.
            Guard(() =>
            {
                // 与 VSTO 运行时相同：创建 ThisAddIn，初始化并运行启动
                _addIn = new ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), _app);
                _addIn.Initialize();
                _addIn.FinishInitialization();
            });
            // 功能区在消息循环内创建，并引发 Load
            BeginInvoke(new Action(() => Guard(() =>
            {
                // Posted with BeginInvoke, this runs once the message loop is going, after startup
                // has finished. Tabs are not shown: every group of every tab of every ribbon is
                // appended in order to the one button strip, each after its ribbon's Load has run.
                foreach (var ribbon in _addIn.CreateRibbonObjects())
                {
                    ribbon.PerformLoad();
                    foreach (var tab in ribbon.Tabs)
                        foreach (var group in tab.Groups) _ribbon.Controls.Add(GroupBox(group));
                }
            })));
            // Polling starts only after the add-in's startup, so the first refresh already shows
            // what OnStartup did.
            _refresh.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is stopped first so no refresh reads the application while the add-in
            // shuts down. OnShutdown runs only if the add-in object was created.
            _refresh.Stop();
            if (_addIn != null) Guard(() => _addIn.OnShutdown());
            base.OnFormClosed(e);
        }
        #endregion

        #region 功能区
        /// <summary>
        /// Lays out a group like the ribbon does, with controls filling columns of three from top
        /// to bottom. For example, seven controls give columns of 3, 3 and 1.
        /// </summary>
        private Control GroupBox(RibbonGroup group)
        {
            var box = new GroupBox { Text = group.Label, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(2) };
            // 与功能区一样每列三个控件
            var flow = new FlowLayoutPanel { Location = new Point(4, 18), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            var items = Flatten(group.Items).ToList();
            for (int i = 0; i < items.Count; i += 3)
            {
                var column = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FlowDirection = FlowDirection.TopDown, WrapContents = false };
                foreach (var item in items.Skip(i).Take(3)) column.Controls.Add(ControlButton(item));
                flow.Controls.Add(column);
            }
            box.Controls.Add(flow);
            return box;
        }

        /// <summary>RibbonBox 只是排版，其控件并入所在组</summary>
        private static IEnumerable<RibbonControl> Flatten(IEnumerable<RibbonControl> items) =>
            items.SelectMany(i => i is RibbonBox b ? Flatten(b.Items) : new[] { i });

        private Control ControlButton(RibbonControl control)
        {
            // Only split buttons and menus have items. For every other control, items stays null
            // and the button clicks the control directly.
            var items = (control as RibbonSplitButton)?.Items ?? (control as RibbonMenu)?.Items;
            var button = new Button
            {
                Text = control.Label + (items != null ? " ▾" : ""), AutoSize = true,
                Image = control.ShowImage && control.Image != null ? new Bitmap(control.Image, 16, 16) : null,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            if (items == null)
            {
                button.Click += (s, e) => Guard(control.PerformClick);
                return button;
            }
            var menu = new ContextMenuStrip();
            // A split button keeps its own action as the first menu entry, while a menu gets only
            // its items.
            if (control is RibbonSplitButton) menu.Items.Add(control.Label, null, (s, e) => Guard(control.PerformClick));
            // foreach gives each iteration its own item variable, so every entry clicks its own
            // control. Items are listed flat: a nested menu gets a single entry that clicks it.
            foreach (var item in items) menu.Items.Add(item.Label, null, (s, e) => Guard(item.PerformClick));
            button.Click += (s, e) => menu.Show(button, new Point(0, button.Height));
            return button;
        }
        #endregion

        #region 工作表
        /// <summary>网格中的选区交给替身（引发 SheetSelectionChange）</summary>
        private void SelectFromGrid()
        {
            // Cleared first so that a selection change made after this point can post a new call.
            _selectPending = false;
            // This runs after the RefreshView that moved the current cell, when _syncing is
            // already false again, so the comparison with the application's selection below is
            // what stops that echo.
            if (_syncing || Sheet == null || _grid.SelectedCells.Count == 0) return;
            var cells = _grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            // A selection that is not a rectangle is widened to its bounding box. For example,
            // cells B2 and D5 give rows 2–5 and columns 2–4, the range B2:D5.
            int r1 = cells.Min(c => c.RowIndex) + 1, r2 = cells.Max(c => c.RowIndex) + 1;
            int c1 = cells.Min(c => c.ColumnIndex) + 1, c2 = cells.Max(c => c.ColumnIndex) + 1;
            Excel.Range current = _app.Selection;
            // If the application's selection already starts at the same cell and holds the same
            // number of cells, nothing is selected. This way, mirroring the add-in's own selection
            // into the grid does not raise a second SheetSelectionChange.
            if (current != null && current.Row == r1 && current.Column == c1 && current.Cells.Count == (r2 - r1 + 1) * (c2 - c1 + 1)) return;
            var ws = Sheet;
            Guard(() => ws.Range[ws.Cells[r1, c1], ws.Cells[r2, c2]].Select());
        }

        /// <summary>定时反映替身的状态：工作表列表、活动表、外接程序所做的选择、单元格、状态栏</summary>
        private void RefreshView()
        {
            _syncing = true;
            try
            {
                var wb = _app.ActiveWorkbook;
                // Hidden sheets are left out, so the user cannot pick them.
                var names = wb == null ? new List<string>() : wb.Worksheets.Cast<Excel.Worksheet>()
                    .Where(w => w.Visible == Excel.XlSheetVisibility.xlSheetVisible).Select(w => w.Name).ToList();
                // The item list is rebuilt only when the names or their order changed, which keeps
                // an open drop-down from being reset on every tick.
                if (!names.SequenceEqual(_sheets.Items.Cast<string>()))
                {
                    _sheets.Items.Clear();
                    _sheets.Items.AddRange(names.ToArray());
                }
                if (Sheet != null && !Equals(_sheets.SelectedItem, Sheet.Name)) _sheets.SelectedItem = Sheet.Name;

                Excel.Range sel = _app.Selection;
                // The current cell moves only to the top-left cell of the application's selection,
                // only inside the shown block, never while the user is editing, and only when it
                // differs, since each assignment raises SelectionChanged. For example, a selection
                // starting at AP1 (column 42) is not mirrored.
                if (sel != null && sel.Row <= GridRows && sel.Column <= GridCols && !_grid.IsCurrentCellInEditMode
                    && (_grid.CurrentCell == null || _grid.CurrentCell.RowIndex != sel.Row - 1 || _grid.CurrentCell.ColumnIndex != sel.Column - 1))
                    _grid.CurrentCell = _grid[sel.Column - 1, sel.Row - 1];

                // StatusBar holds the boolean false when no text is set, so anything other than a
                // string shows the ready text.
                object status = _app.StatusBar;
                _status.Text = status is string s ? s : "就绪";
                // Invalidate makes the virtual grid ask again for every visible cell, which picks
                // up values the add-in wrote.
                _grid.Invalidate();
            }
            finally { _syncing = false; }
        }
        #endregion

        #region 工具
        /// <summary>
        /// Calls into add-in code go through Guard, so an exception becomes an error box instead of
        /// leaving the message loop.
        /// </summary>
        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex) { Report(ex); }
        }

        internal static void Report(Exception ex) =>
            MessageBox.Show(ex.ToString(), "外接程序出错", MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>
        /// Turns a column number into letters, base 26 without a zero digit. For 28: 27 % 26 = 1
        /// gives "B", then col = 27 / 26 = 1 gives "A", so "AB". For 26: 25 % 26 = 25 gives "Z",
        /// then col = 25 / 26 = 0, so "Z".
        /// </summary>
        private static string Letters(int col)
        {
            string s = "";
            for (; col > 0; col = (col - 1) / 26) s = (char)('A' + (col - 1) % 26) + s;
            return s;
        }
        #endregion
    }
}
