/*
 * Base view model that gives subclasses a shared PopupService instance and a PromptMessage
 * property, which raises change notification only when the text changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MingUI;

namespace EvmeTor.DataService.vposDataUploadService.Mvvm.VM
{
    public class BaseViewModel : ObservableObject
    {
        protected IPopupService popupService = new PopupService();

        private string promptMessage;

        public string PromptMessage
        {
            get => promptMessage;
            set
            {
                if (promptMessage != value)
                {
                    promptMessage = value;
                    OnPropertyChanged(nameof(PromptMessage));
                }
            }
        }
    }
}
