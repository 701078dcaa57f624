// Stand-in for Telerik UI for WinForms (RadGridView), which is not served: a DataGridView with
// the template, column, row and command-cell members the configuration app (011) uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Wraps a plain DataGridView in a Panel. Each Telerik-style column becomes a DataGridView
    /// column when it is added. Rows go into the grid and into a parallel list, and a click on a
    /// button cell is raised as CommandCellClick.
    /// </summary>
    public enum GridViewAutoSizeColumnsMode { None, Fill }

    public abstract class GridViewColumn
    {
        public string Name { get; set; }
        public string HeaderText { get; set; }
        public int Width { get; set; } = 100;
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
        public bool EnableExpressionEditor { get; set; }

        internal abstract DataGridViewColumn CreateColumn();
    }

    public class GridViewTextBoxColumn : GridViewColumn
    {
        internal override DataGridViewColumn CreateColumn()
        {
            return new DataGridViewTextBoxColumn();
        }
    }

    public class GridViewImageColumn : GridViewColumn
    {
        public ImageLayout ImageLayout { get; set; }

        internal override DataGridViewColumn CreateColumn()
        {
            DataGridViewImageColumn c = new DataGridViewImageColumn();
            // The column's ImageLayout is not used: every image column here lays out Normal, while
            // Telerik's GridViewImageColumn applies its own ImageLayout.
            c.ImageLayout = DataGridViewImageCellLayout.Normal;
            return c;
        }
    }

    public class GridViewCommandColumn : GridViewColumn
    {
        public string DefaultText { get; set; }
        public bool UseDefaultText { get; set; }

        internal override DataGridViewColumn CreateColumn()
        {
            DataGridViewButtonColumn c = new DataGridViewButtonColumn();
            c.Text = DefaultText;
            c.UseColumnTextForButtonValue = UseDefaultText;
            return c;
        }
    }

    public class GridViewCellInfo
    {
        private readonly DataGridViewCell cell;

        internal GridViewCellInfo(DataGridViewCell cell)
        {
            this.cell = cell;
        }

        public object Value
        {
            get { return cell.Value; }
            set { cell.Value = value; }
        }
    }

    public class GridViewCellInfoCollection
    {
        private readonly DataGridViewRow row;

        internal GridViewCellInfoCollection(DataGridViewRow row)
        {
            this.row = row;
        }

        public GridViewCellInfo this[string name] { get { return new GridViewCellInfo(row.Cells[name]); } }
    }

    public class GridViewRowInfo
    {
        internal GridViewRowInfo(DataGridViewRow row)
        {
            Cells = new GridViewCellInfoCollection(row);
        }

        public GridViewCellInfoCollection Cells { get; private set; }
    }

    public class GridViewRowCollection : IEnumerable<GridViewRowInfo>
    {
        private readonly DataGridView grid;
        private readonly List<GridViewRowInfo> rows = new List<GridViewRowInfo>();

        internal GridViewRowCollection(DataGridView grid)
        {
            this.grid = grid;
        }

        public int Count { get { return rows.Count; } }

        internal GridViewRowInfo this[int index] { get { return rows[index]; } }

        public GridViewRowInfo Add(params object[] values)
        {
            GridViewRowInfo row = new GridViewRowInfo(grid.Rows[grid.Rows.Add(values)]);
            rows.Add(row);
            return row;
        }

        public void Clear()
        {
            grid.Rows.Clear();
            rows.Clear();
        }

        public IEnumerator<GridViewRowInfo> GetEnumerator() { return rows.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return rows.GetEnumerator(); }
    }

    public class GridViewColumnCollection
    {
        private readonly DataGridView grid;
        private readonly List<GridViewColumn> columns = new List<GridViewColumn>();

        internal GridViewColumnCollection(DataGridView grid)
        {
            this.grid = grid;
        }

        internal GridViewColumn this[int index] { get { return columns[index]; } }

        /// <summary>
        /// In Fill mode the widths are shares of the grid's width; a column with a MaxWidth keeps
        /// that width.
        /// </summary>
        public void Add(GridViewColumn column)
        {
            DataGridViewColumn c = column.CreateColumn();
            c.Name = column.Name;
            c.HeaderText = column.HeaderText;
            // Columns are never sortable in this stub, whereas Telerik's grid sorts on a header
            // click by default.
            c.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (column.MinWidth > 0)
                c.MinimumWidth = column.MinWidth;
            // MaxWidth here fixes the column's width and takes it out of Fill sizing, whereas in
            // Telerik MaxWidth only caps the width.
            if (column.MaxWidth > 0)
            {
                c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                c.Width = column.MaxWidth;
            }
            else
            {
                c.Width = column.Width;
                c.FillWeight = column.Width;
            }
            columns.Add(column);
            grid.Columns.Add(c);
        }
    }

    public class GridViewTemplate : ISupportInitialize
    {
        private readonly DataGridView grid;

        internal GridViewTemplate(DataGridView grid)
        {
            this.grid = grid;
            Columns = new GridViewColumnCollection(grid);
            Rows = new GridViewRowCollection(grid);
        }

        /// <summary>
        /// These flags are only stored. In Telerik, AllowAddNewRow and AllowEditRow change the
        /// grid; here the new row stays off and editing follows ReadOnly alone.
        /// </summary>
        public bool AllowAddNewRow { get; set; }
        public bool AllowDragToGroup { get; set; }
        public bool AllowEditRow { get; set; }
        public bool AllowRowReorder { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public GridViewColumnCollection Columns { get; private set; }
        public GridViewRowCollection Rows { get; private set; }

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get { return grid.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill ? GridViewAutoSizeColumnsMode.Fill : GridViewAutoSizeColumnsMode.None; }
            set { grid.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        }

        public void BestFitColumns()
        {
            if (grid.AutoSizeColumnsMode != DataGridViewAutoSizeColumnsMode.Fill)
                grid.AutoResizeColumns();
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row, GridViewColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridViewRowInfo Row { get; private set; }
        public GridViewColumn Column { get; private set; }
    }

    public delegate void CommandCellClickEventHandler(object sender, GridViewCellEventArgs e);

    public class RadGridView : Panel, ISupportInitialize
    {
        private readonly DataGridView grid = new DataGridView();

        public RadGridView()
        {
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.BackgroundColor = System.Drawing.SystemColors.Window;
            grid.CellContentClick += Grid_CellContentClick;
            Controls.Add(grid);
            MasterTemplate = new GridViewTemplate(grid);
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public GridViewTemplate MasterTemplate { get; private set; }
        public GridViewRowCollection Rows { get { return MasterTemplate.Rows; } }
        public event CommandCellClickEventHandler CommandCellClick;

        public bool ReadOnly
        {
            get { return grid.ReadOnly; }
            set { grid.ReadOnly = value; }
        }

        public bool AutoSizeRows
        {
            get { return grid.AutoSizeRowsMode != DataGridViewAutoSizeRowsMode.None; }
            set { grid.AutoSizeRowsMode = value ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None; }
        }

        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || !(grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn))
                return;
            if (CommandCellClick != null)
                CommandCellClick(this, new GridViewCellEventArgs(Rows[e.RowIndex], MasterTemplate.Columns[e.ColumnIndex]));
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
