/*
 * Keeps a running log of device state changes and shows it in a DataGridView, one row per change.
 * AddEvent records a SysEvent only when the device output's state changes, and it writes the new
 * state back to that output. It then appends a row whose Tag points at the recorded event.
 * Selecting a row reads that Tag and asks the main physical view to navigate to the event's
 * device. Adding rows keeps the grid scrolled to the end while the user is already near the
 * bottom.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Pairs an event kind with the device it concerns; grid rows carry one of these in their Tag.
    /// </summary>
    class SysEvent
    {
        public EventType type;
        public PhysicalManager target;
        public SysEvent(EventType e, PhysicalManager d)
        {
            type = e;
            target = d;
        }
    }

    class EventsLog
    {
        private System.Windows.Forms.Timer _timer;
        private DataGridView _grid;
        private Random r = new Random();

        /// <summary>
        /// Holds every accepted event in arrival order; the initial capacity only presizes the
        /// list.
        /// </summary>
        private List<SysEvent> _events = new List<SysEvent>(10000);

        public EventsLog(DataGridView dgv)
        {
            _grid = dgv;

            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.MultiSelect = false;
            
            // Four columns, filled by position in AddEvent: a narrow blank marker, then time,
            // source name and event text.
            _grid.Columns.Add("1", "");
            _grid.Columns.Add("2", "Время");
            _grid.Columns.Add("3", "Источник");
            _grid.Columns.Add("4", "Событие");
            
            _grid.Columns[0].Width = 10;
            _grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            _grid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _grid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            
            _grid.SelectionChanged += new EventHandler(_grid_SelectionChanged);
            _grid.Rows.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(Rows_CollectionChanged);
        }

        void Rows_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
            {
                if (_grid.FirstDisplayedCell != null)
                {
                    // Follows the tail only when the viewport reaches within two rows of the end.
                    // With 20 rows shown from index 80 and 101 rows, 100 >= 99, so it jumps to the
                    // last row; from index 10 it stays put.
                    if (_grid.DisplayedRowCount(true) + _grid.FirstDisplayedCell.RowIndex >= _grid.RowCount - 2)
                        _grid.FirstDisplayedCell = _grid.Rows[_grid.RowCount - 1].Cells[0];
                }
            }
        }

        void _grid_SelectionChanged(object sender, EventArgs e)
        {
            if (_grid.SelectedRows.Count > 0)
            {
                // The Tag is set in AddEvent, so every row in this grid holds a SysEvent.
                SysEvent se = (SysEvent)_grid.SelectedRows[0].Tag; // строки можно отсортировать
                MonitorUI.MainPhysicalView.NavigateTo(se.target);
            }
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            // Picks one of the first four EventType values and a random object index, then hands
            // them to AddEvent, which drops the event if the state is unchanged.
            EventType type = (EventType) r.Next(4);
            int x = r.Next(MonitorUI.MainManager.GetObjectsCount());
            if (MonitorUI.MainManager.GetObjectsCount() > x)
                AddEvent((PhysicalManager)MonitorUI.MainManager.GetObject(x), type);            
        }

        public void AddEvent(PhysicalManager dm, EventType evType)
        {           
            if (dm.RelatedOutput.State == (int)evType) // не генерируем события когда состояние не менялось!
                return;

            // The state is written after the event is recorded, so the next identical event for
            // this device is filtered out above.
            _events.Add(new SysEvent(evType, dm));
            dm.RelatedOutput.State = (int)evType;
                        
            // Any value outside the four cases leaves the event column blank.
            string type = "";
            switch (evType)
            {
                case EventType.EFire:
                    type = "ПОЖАР";
                    break;
                case EventType.EWarning:
                    type = "Внимание";
                    break;
                case EventType.EMalfunction:
                    type = "Неисправность";
                    break;
                case EventType.ENorm:
                    type = "Норма";
                    break;
            }
            string time = DateTime.Now.ToShortTimeString(); 
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(_grid, new string[] {"", time, dm.RelatedOutput.Name, type});
            // The event just appended is the last list item, which links this row to it for
            // selection.
            row.Tag = _events[_events.Count - 1];
            _grid.Rows.Add(row);

            
        }
    }
}
