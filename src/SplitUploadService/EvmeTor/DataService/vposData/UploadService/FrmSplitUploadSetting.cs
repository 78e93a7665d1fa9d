/*
 * Modal settings dialog for the upload service. On load it fills its text boxes from the saved
 * configuration; on Confirm it checks the required fields, parses the numeric ones into a new
 * GlobalConfiguration, saves it through AppRepository and hands it to OnConfirmSetting before
 * closing. Parse failures show a warning and keep the dialog open; other exceptions are only
 * logged. Rows are laid out by AddField, which appends a label and a box to a two-column table.
 */
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposData.UploadService
{
    /// <summary>
    /// 上传服务的设置: 显示已保存的配置, 确定后检查必填项, 保存并交给 OnConfirmSetting
    /// </summary>
    public class FrmSplitUploadSetting : Form
    {
        private const string TAG = "FrmSplitUploadSetting";

        /// <summary>
        /// Set by the caller before showing; receives the new configuration after a successful
        /// confirm. When null, nobody is notified.
        /// </summary>
        public Action<MGConfig> OnConfirmSetting { get; set; }

        private readonly AppRepository appRepository = new AppRepository();
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };

        /// <summary>
        /// Created by AddField in the constructor, so their order there is the row order on screen.
        /// </summary>
        private readonly TextBox txtStoreId, txtStoreName, txtMerchantId, txtUserId, txtTokenUrl, txtSyncUrl, txtSignalRHost, txtKafka, txtInterval, txtFastLinePeriod;
        private readonly CheckBox chkKeepHistory = new CheckBox { Text = "Keep uploaded records (history)", AutoSize = true };

        public FrmSplitUploadSetting()
        {
            Text = "Upload Service Setting";
            ClientSize = new Size(520, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            txtStoreId = AddField("Store ID *");
            txtStoreName = AddField("Store name");
            txtMerchantId = AddField("Merchant ID *");
            txtUserId = AddField("User ID *");
            txtTokenUrl = AddField("Token URL *");
            txtSyncUrl = AddField("Data upload URL *");
            txtSignalRHost = AddField("SignalR hub URL");
            txtKafka = AddField("Kafka server");
            txtInterval = AddField("Slow line interval (s) *");
            txtFastLinePeriod = AddField("Fast line interval (s)");
            table.Controls.Add(chkKeepHistory, 1, table.RowCount++);

            // RightToLeft flow puts the first added button, Cancel, at the right edge, with
            // Confirm to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            var btnOk = new Button { Text = "Confirm" };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) => OnConfirm();
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);
            // The Fill table is added before the Bottom panel: WinForms docks later-added controls
            // first, so the buttons take the bottom strip and the table fills the rest.
            Controls.Add(table);
            Controls.Add(buttons);
            // Enter triggers Confirm; Escape triggers Cancel, whose DialogResult closes the
            // dialog.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Fields are refilled from storage on every load, so unsaved edits from an earlier
            // showing are replaced.
            Load += (s, e) => ShowConfig(appRepository.LoadConfig());
        }

        private TextBox AddField(string label)
        {
            var text = new TextBox { Dock = DockStyle.Fill };
            // Both cells use the current RowCount, which is then increased, so each call fills
            // exactly one new row.
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(text, 1, table.RowCount++);
            return text;
        }

        private void ShowConfig(GlobalConfiguration config)
        {
            if (config == null) return;
            txtStoreId.Text = config.store_id.ToString();
            txtStoreName.Text = config.store_name;
            txtMerchantId.Text = config.merchantId;
            txtUserId.Text = config.UserId;
            txtTokenUrl.Text = config.access_token_url;
            txtSyncUrl.Text = config.cloud_sync_url;
            txtSignalRHost.Text = config.SignalRHost;
            txtKafka.Text = config.kafkaServerIp;
            txtInterval.Text = config.interval.ToString();
            // A null fast line period shows as an empty box; a null keep-history flag shows as
            // unchecked.
            txtFastLinePeriod.Text = config.fastLinePeriod?.ToString();
            chkKeepHistory.Checked = config.IsKeepHistory == true;
        }

        private void OnConfirm()
        {
            GlobalConfiguration config;
            try
            {
                ValidationRequires.NotNullOrEmpty(txtStoreId, () => "Store ID is required.");
                ValidationRequires.NotNullOrEmpty(txtMerchantId, () => "Merchant ID is required.");
                ValidationRequires.NotNullOrEmpty(txtUserId, () => "User ID is required.");
                ValidationRequires.NotNullOrEmpty(txtTokenUrl, () => "Token URL is required.");
                ValidationRequires.NotNullOrEmpty(txtSyncUrl, () => "Data upload URL is required.");
                ValidationRequires.NotNullOrEmpty(txtInterval, () => "Slow line interval is required.");
                // Fields not on the form take their defaults: fastLineTables is null and
                // IsFirstRun is true. Example: ' 42 ' parses to 42, and an empty fast line box
                // gives null rather than 0.
                config = new GlobalConfiguration
                {
                    store_id = long.Parse(txtStoreId.Text.Trim()),
                    store_name = txtStoreName.Text.Trim(),
                    merchantId = txtMerchantId.Text.Trim(),
                    UserId = txtUserId.Text.Trim(),
                    access_token_url = txtTokenUrl.Text.Trim(),
                    cloud_sync_url = txtSyncUrl.Text.Trim(),
                    SignalRHost = txtSignalRHost.Text.Trim(),
                    kafkaServerIp = txtKafka.Text.Trim(),
                    interval = int.Parse(txtInterval.Text.Trim()),
                    fastLinePeriod = string.IsNullOrWhiteSpace(txtFastLinePeriod.Text) ? (int?)null : int.Parse(txtFastLinePeriod.Text.Trim()),
                    IsKeepHistory = chkKeepHistory.Checked,
                };
            }
            catch (FormatException)
            {
                // Reached when a number box holds non-digits, e.g. store ID 'A12'; a value too
                // large for long or int throws OverflowException instead and goes to the general
                // handler.
                MessageBox.Show("Store ID and the intervals must be numbers.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            catch (Exception ex)
            {
                // The exception is only logged; the dialog stays open and nothing is saved.
                Log.w(TAG, ex.Message);
                return;
            }

            appRepository.SaveConfig(config);
            appRepository.SaveConfig(config, true);
            // Setting DialogResult closes the modal dialog once this handler returns;
            // OnConfirmSetting runs before that, while the form is still shown.
            DialogResult = DialogResult.OK;
            OnConfirmSetting?.Invoke(config);
            Close();
        }
    }
}
