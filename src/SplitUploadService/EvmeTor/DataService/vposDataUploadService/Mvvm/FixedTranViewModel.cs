/*
 * View model for checking a chosen date for missing transactions and re-uploading them. OnLoad
 * reads the store config to set the store id and date limits. OnCompareTrn stores the chosen date
 * in TransationDate and runs CompareTrnAsync, which asks TranOrderServiceImpl for missing
 * transactions and shows them through Orders and DataSource. When none are found, it checks for a
 * missing report and offers, through a yes/no popup, to upload only the report. The upload
 * commands send the first order or every order in a TranCheckerDTO, then the report for its date.
 * ShowLoading and ShowLoadingCursor are raised around each operation, and exception messages land
 * in MyProperty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.DataService.vposDataUploadService.Model.DTO;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using CommunityToolkit.Mvvm.Messaging;
using static CommunityToolkit.Mvvm.Messaging.IMessengerExtensions;
using EvmeTor.Market.Core.UI;
using System.Windows.Forms;
using EvmeTor.DataService.vposDataUploadService.Model.VO;
using EvmeTor.Market.Common.Util;
using MingUI;
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using EvmeTor.DataService.vposDataUploadService.Mvvm.VM;

namespace EvmeTor.DataService.vposDataUploadService.Mvvm
{
    internal partial class FixedTranViewModel : BaseViewModel
    {
        /// <summary>
        /// Each view model instance creates its own repository and service, and every command below
        /// goes through these two.
        /// </summary>
        AppRepository appRepository = new AppRepository();
        TranOrderServiceImpl tranOrderService = new TranOrderServiceImpl();

        public ObservableCollection<TransVO> LossOrders = new ObservableCollection<TransVO>();

        /// <summary>
        /// Commands are created once here. DataSource starts as an empty list rather than null.
        /// </summary>
        public FixedTranViewModel()
        {
            IncrementCommand = new RelayCommand(Increment);
            OnLoadCommand = new RelayCommand(OnLoad);
            // This command uploads only the first order of the DTO, while OnUploadAllCommand below
            // uploads all of them.
            OnUploadCommand = new AsyncRelayCommand<TranCheckerDTO>(UploadTransAsync);

            OnloadAsyncCommand = new AsyncRelayCommand(OnloadAsync);
            LossOrders = new ObservableCollection<TransVO>();
            DataSource = new List<TransVO>();
            OnUploadAllCommand = new AsyncRelayCommand<TranCheckerDTO>(UploadAllTransAsync);
        }

        private int _storeId;

        public int StoreId
        {
            get => _storeId;
            set => SetProperty(ref _storeId, value);
        }

        public IRelayCommand IncrementCommand { get; }

        private void Increment()
        {
            StoreId++;
        }

        private DateTime? _orderDate;

        public DateTime? OrderDate
        {
            get => _orderDate;
            set => SetProperty(ref _orderDate, value);
        }

        private DateTime _maxDate;

        public DateTime MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }

        private bool _showLoading;

        /// <summary>
        /// This property raises PropertyChanged on every assignment, even when the value is
        /// unchanged, unlike the SetProperty-based properties.
        /// </summary>
        public bool ShowLoading
        {
            get
            {
                return _showLoading; 
            }
            set
            {
                _showLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
            }
        }

        private bool _showLoadingCursor;

        /// <summary>
        /// Each assignment also sets ShowLoadingCursorReversed to the opposite value, so the two
        /// flags always stay inverse once this setter has run.
        /// </summary>
        public bool ShowLoadingCursor
        {
            get => _showLoadingCursor;
            set
            {
                SetProperty(ref _showLoadingCursor, value);
                ShowLoadingCursorReversed = !value;
            }
        }

        /// <summary>
        /// This starts as true to match _showLoadingCursor's default of false before the
        /// ShowLoadingCursor setter is first used.
        /// </summary>
        private bool _ShowLoadingCursorReversed = true;

        public bool ShowLoadingCursorReversed
        {
            get => _ShowLoadingCursorReversed;
            set {
                SetProperty(ref _ShowLoadingCursorReversed, value);
            }
        }

        public IRelayCommand OnLoadCommand { get; }

        public IRelayCommand OnUploadCommand { get; }

        private ObservableCollection<TransVO> Orders = new ObservableCollection<TransVO>();

        private List<TransVO> _dataSource;

        /// <summary>
        /// The check is by reference, so assigning a new list raises a notification but adding to
        /// the current list does not. CompareTrnAsync therefore always assigns a fresh list.
        /// </summary>
        public List<TransVO> DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource != value)
                {
                    _dataSource = value;
                    OnPropertyChanged(nameof(DataSource));
                }
            }
        }

        /// <summary>
        /// This holds the message of the last exception caught by the compare and upload methods.
        /// </summary>
        private string myProperty;

        public string MyProperty
        {
            get => myProperty;
            set {
                if (myProperty != value)
                {
                    myProperty = value;
                    OnPropertyChanged(nameof(MyProperty));
                }
            }
        }

        private string _tipsMessage;

        public string TipsMessage
        {
            get => _tipsMessage;
            set => SetProperty(ref _tipsMessage, value);
        }

        /// <summary>
        /// If LoadConfig returns null, StoreId, OrderDate and MaxDate keep their previous values.
        /// Convert.ToInt32 throws if store_id is not numeric text.
        /// </summary>
        private void OnLoad()
        {

            ShowLoading = false;
            var cfg = appRepository?.LoadConfig(true);
            if(cfg != null)
            {
                StoreId = Convert.ToInt32(cfg.store_id);
                var maxDate = appRepository.GetPreviousDateTime();
                OrderDate = DateTime.Now;
                MaxDate = maxDate;
            }
        }

        /// <summary>
        /// A null or empty result clears the grid and falls through to the missing-report check.
        /// Otherwise the missing orders fill both Orders and DataSource.
        /// </summary>
        private async Task CompareTrnAsync(DateTime trnDate)
        {
            ShowLoading = true;
            TipsMessage = "";
            try
            {
                var lossOrders = await tranOrderService.ListLossTrans(trnDate);
                if (lossOrders == null || lossOrders.Count == 0)
                {
                    DataSource = new List<TransVO>();

                    var isMiss  = await tranOrderService.CheckMissingReportAsync(trnDate);
                    if (isMiss)
                    {
                        

                        var tips = "Missing report found.\r\n\r\nDo you want to just update the report data?";
                        popupService.ShowMessageYesNo("Question", tips, () =>
                        {
                            // The DTO carries no orders, so UploadTransAsync uploads only the
                            // report. Its date comes from TransationDate, which OnCompareTrn set
                            // to the same date before calling here.
                            var dto = new TranCheckerDTO() { selectDate = TransationDate };
                            OnUploadSignleOrder(dto);
                        });
                    }
                    else
                    {
                        PromptMessage = "Missing order not found.";
                    }

                    // The early return skips the final reset at the end, so loading is turned off
                    // here too.
                    ShowLoading = false;
                    return;
                }

                TipsMessage = $"{lossOrders.Count} orders are missing.";
                Console.WriteLine("========================> "+lossOrders.Count);
                // Orders is cleared and refilled one item at a time, while DataSource receives the
                // service's list instance itself.
                Orders.Clear();
                foreach (var order in lossOrders)
                {
                    Orders.Add(order);
                }

                DataSource = lossOrders;
            }
            catch (Exception ex)
            {
                MyProperty = ex.Message ?? "";
            }

            ShowLoading = false;
        }

        /// <summary>
        /// The report for dto.selectDate is uploaded even when dto.orders is null or empty. Any
        /// exception, including a null dto, is caught and stored in MyProperty.
        /// </summary>
        private async Task UploadTransAsync(TranCheckerDTO dto)
        {
            ShowLoadingCursor = true;
            ShowLoading = true;
            try
            {
                if(dto.orders != null && dto.orders.Count > 0)
                {
                    var order = dto.orders[0];
                    await tranOrderService?.OnUploadOrderAsync(order.OrderNo, order.Station);
                }
                await tranOrderService?.OnUploadReportAsync(dto.selectDate);
                // Success here shows a short toast, whereas UploadAllTransAsync sets PromptMessage
                // instead.
                MingPrompt.MakeText(null, "Operation complete.", MingPrompt.LENGTH_SHORT).Show();
            }
            catch (Exception ex)
            {
                MyProperty = ex.Message ?? "";
            }
            // The flags are reset after the try/catch, so they clear on both success and failure.
            ShowLoading = false;
            ShowLoadingCursor = false;
        }

        /// <summary>
        /// [RelayCommand] has the toolkit generate a command property that wraps this method.
        /// </summary>
        [RelayCommand]
        public void ABC()
        {
            StoreId++;
        }

        [RelayCommand]
        public void OnInit()
        {
            Console.WriteLine("On init -----> ");
        }

        public IRelayCommand OnloadAsyncCommand { get; }

        private async Task OnloadAsync()
        {
        }

        /// <summary>
        /// Orders are uploaded one after another, each awaited before the next. With three orders
        /// where the second throws, only the first is sent, and the third order and the report are
        /// skipped.
        /// </summary>
        private async Task UploadAllTransAsync(TranCheckerDTO dto)
        {
            ShowLoadingCursor = true;
            ShowLoading = true;
            try
            {
                if (dto.orders != null && dto.orders.Count > 0)
                {
                    foreach (var order in dto.orders)
                    {
                        await tranOrderService?.OnUploadOrderAsync(order.OrderNo, order.Station);
                    }
                }
                await tranOrderService?.OnUploadReportAsync(dto.selectDate);
                // Completion is reported through the PromptMessage inherited from BaseViewModel.
                PromptMessage = "Operation complete.";
            }
            catch(Exception ex)
            {
                MyProperty  = ex.Message ?? "";
            }

            ShowLoading = false;
            ShowLoadingCursor = false;
        }

        public IRelayCommand OnUploadAllCommand { get; }

        /// <summary>
        /// This is the target of the missing-report popup callback. Upload failures are caught
        /// inside UploadTransAsync rather than escaping this async void method.
        /// </summary>
        [RelayCommand]
        public async void OnUploadSignleOrder(TranCheckerDTO dto)
        {
            await UploadTransAsync(dto);
        }

        /// <summary>
        /// Set by OnCompareTrn and read by the popup callback in CompareTrnAsync to date the
        /// report-only upload.
        /// </summary>
        private DateTime transationDate;

        public DateTime TransationDate
        {
            get { return transationDate; }
            set {
                if (transationDate != value)
                {
                    transationDate = value;
                    OnPropertyChanged(nameof(TransationDate));
                }
            }
        }

        /// <summary>
        /// TransationDate is assigned before the comparison starts, so a later popup callback uses
        /// this same date.
        /// </summary>
        [RelayCommand]
        public async void OnCompareTrn(DateTime selectedDate)
        {
            TransationDate = selectedDate;
            await CompareTrnAsync(selectedDate);
        }
    }
}
