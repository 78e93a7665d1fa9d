/*
 * Window for finding and re-uploading the transactions the cloud lacks for one day. It holds no
 * logic of its own: loading, comparing and uploading run as FixedTranViewModel commands, and the
 * view model's PropertyChanged events are mapped one property at a time onto the picker, grid,
 * labels and buttons. Upload requests are built as a TranCheckerDTO from the picked date and
 * either all listed orders or the clicked row.
 */
using EvmeTor.DataService.vposDataUploadService.Model.DTO;
using EvmeTor.DataService.vposDataUploadService.Model.VO;
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.DataService.vposDataUploadService.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Mvvm.View
{
    /// <summary>
    /// 补传交易: 比较某天本地与云端的交易, 列出缺少的单并上传 (FixedTranViewModel)
    /// </summary>
    public class FrmFixedTran : Form
    {
        // made off the window's thread: the view model reads the cloud token synchronously
        private readonly FixedTranViewModel viewModel = System.Threading.Tasks.Task.Run(() => new FixedTranViewModel()).Result;

        /// <summary>
        /// Its MaxDate and Value are set from the view model's MaxDate once that is reported.
        /// </summary>
        private readonly DateTimePicker dtpDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(12, 12), Width = 140 };
        private readonly Button btnCompare = new Button { Text = "Compare", Location = new Point(160, 11), Width = 90 };
        private readonly Button btnUploadAll = new Button { Text = "Upload all", Location = new Point(256, 11), Width = 90 };
        private readonly Label lblLoading = new Label { Text = "Loading...", Location = new Point(356, 16), AutoSize = true, Visible = false };
        private readonly Label lblTips = new Label { Location = new Point(12, 44), Size = new Size(460, 18) };
        private readonly Label lblPrompt = new Label { Location = new Point(12, 64), Size = new Size(460, 18), ForeColor = Color.DarkGreen };
        private readonly Label lblError = new Label { Location = new Point(12, 84), Size = new Size(460, 18), ForeColor = Color.Red };
        /// <summary>
        /// The columns are defined below; with AutoGenerateColumns off, other TransVO properties
        /// stay out of the grid.
        /// </summary>
        private readonly MingDataGridView grid = new MingDataGridView
        {
            Location = new Point(12, 108), Size = new Size(460, 240), AutoGenerateColumns = false, AllowUserToAddRows = false, ReadOnly = true,
        };

        public FrmFixedTran()
        {
            Text = "Fix Missing Transactions";
            ClientSize = new Size(484, 360);
            StartPosition = FormStartPosition.CenterParent;
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(TransVO.SaleOrderNo), HeaderText = "Order No", Width = 180 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = nameof(TransVO.Station), HeaderText = "Station", Width = 120 });
            // Every row shows an Upload button, and clicking it uploads that row only.
            grid.Columns.Add(new MyDataGridViewButtonColumn { HeaderText = "", Text = "Upload", UseColumnTextForButtonValue = true, Width = 100 });
            Controls.AddRange(new Control[] { dtpDate, btnCompare, btnUploadAll, lblLoading, lblTips, lblPrompt, lblError, grid });

            viewModel.PropertyChanged += OnViewModelChanged;
            // Date drops the time of day, so the view model gets midnight of the picked day.
            btnCompare.Click += (s, e) => viewModel.CompareTrnCommand.Execute(dtpDate.Value.Date);
            // Sends every order currently listed; an empty list gives a checker with no orders.
            btnUploadAll.Click += (s, e) => viewModel.OnUploadAllCommand.Execute(CreateChecker(Orders()));
            grid.CellContentClick += (s, e) =>
            {
                // RowIndex is -1 for header clicks; only cells of the button column trigger an
                // upload.
                if (e.RowIndex >= 0 && grid.Columns[e.ColumnIndex] is MyDataGridViewButtonColumn)
                {
                    // The row index is used to index the view model's current list, which is the
                    // list the grid is bound to.
                    viewModel.OnUploadCommand.Execute(CreateChecker(new List<TransVO> { Orders()[e.RowIndex] }));
                }
            };
            // Runs once per form instance, before the form is first shown.
            Load += (s, e) => viewModel.OnLoadCommand.Execute(null);
        }

        private List<TransVO> Orders()
        {
            // Reads DataSource by name through ViewModelHelper; a null list becomes an empty one,
            // so callers never index null.
            return ViewModelHelper.GetPropertyValue<List<TransVO>>(viewModel, nameof(FixedTranViewModel.DataSource)) ?? new List<TransVO>();
        }

        private TranCheckerDTO CreateChecker(List<TransVO> orders)
        {
            return new TranCheckerDTO
            {
                orders = orders.Select(it => new OrderDTO { OrderNo = it.SaleOrderNo, Station = it.Station }).ToList(),
                selectDate = dtpDate.Value.Date,
            };
        }

        private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events that arrive after the window is disposed are dropped.
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                // The view model may raise events on other threads, so the same event is reposted
                // asynchronously to the window's thread and handled there.
                BeginInvoke((Action)(() => OnViewModelChanged(sender, e)));
                return;
            }
            switch (e.PropertyName)
            {
                case nameof(FixedTranViewModel.MaxDate):
                    // MaxDate is set first because setting Value above the current MaxDate throws.
                    dtpDate.MaxDate = viewModel.MaxDate;
                    dtpDate.Value = viewModel.MaxDate;
                    break;
                case nameof(FixedTranViewModel.DataSource):
                    grid.DataSource = Orders();
                    break;
                case nameof(FixedTranViewModel.ShowLoading):
                    lblLoading.Visible = viewModel.ShowLoading;
                    // The buttons stay off while loading, so no compare or upload starts while one
                    // is running.
                    btnCompare.Enabled = btnUploadAll.Enabled = !viewModel.ShowLoading;
                    break;
                case nameof(FixedTranViewModel.ShowLoadingCursor):
                    UseWaitCursor = viewModel.ShowLoadingCursor;
                    break;
                case nameof(FixedTranViewModel.TipsMessage):
                    lblTips.Text = viewModel.TipsMessage;
                    break;
                case nameof(FixedTranViewModel.PromptMessage):
                    lblPrompt.Text = viewModel.PromptMessage;
                    break;
                // MyProperty's text goes to the red error label.
                case nameof(FixedTranViewModel.MyProperty):
                    lblError.Text = viewModel.MyProperty;
                    break;
            }
        }
    }
}
