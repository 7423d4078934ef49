/*
 * The final stage writes the decoded answer to the dongle through
 * GuardantUpdate.Instance.TryApplyAnswer on a pool thread and reports the outcome through
 * ResultText or ErrorText. IsUpdating is true while the call runs. After a successful write, going
 * back is disabled. NextIsCloseApp is set and Next returns no further stage.
 */
using Avalonia.Collections;
using Avalonia.Data;
using NetVideo.Analytics.SDK;
using NetVideo.Guardant.Domain;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using GuardantShared;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    class FinishUpdatingStageViewModel : Infrastructure.StageViewModel
    {

        public DongleInfo DongleInfo { get; }

        string _resultText = "";
        public string ResultText
        {
            get => _resultText;
            private set => this.RaiseAndSetIfChanged(ref _resultText, value);
        }

        private bool _isUpdating = false;
        public bool IsUpdating
        {
            get => _isUpdating;
            private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
        }

        private string _errorText = "";
        public string ErrorText
        {
            get => _errorText;
            private set => this.RaiseAndSetIfChanged(ref _errorText, value);
        }

        /// <summary>
        /// Stays true throughout, including while IsUpdating is true.
        /// </summary>
        public override bool CanNext { get; set; } = true;

        public override bool CanPrev { get; set; } = true;

        public override Infrastructure.IStage Next()
        {
            return null;
        }

        public FinishUpdatingStageViewModel(Infrastructure.IStage prevStage, string answerText, DongleInfo dongleInfo) : base(prevStage)
        {
            this.DongleInfo = dongleInfo;
            NextIsCloseApp = true;

            // The key is written off the UI thread so the window stays responsive. The constructor
            // returns before the outcome is known.
            UpdateAsync(answerText);
        }

        public async void UpdateAsync(string answerText)
        {
            IsUpdating = true;
            try
            {
                // Malformed text throws FormatException here, which the catch below turns into
                // ErrorText before any dongle call.
                var answer = Convert.FromBase64String(answerText);
                string errorMessage = "";
                // The program number is cast to a byte for the call; errorMessage is filled
                // through the out parameter inside the lambda and read after the await.
                var status = await Task.Run(() => GuardantUpdate.Instance.TryApplyAnswer((byte)DongleInfo.ProgramNumber, DongleInfo.Id.InternalId, answer, DongleAccessCodes.PublicCode, DongleAccessCodes.PrivateReadCode, out errorMessage));
                if (status)
                {
                    ResultText = "Ключ успешно обновлен.";
                    // CanPrev is an auto-property, so the change is raised by hand on the next
                    // line.
                    CanPrev = false;
                    this.RaisePropertyChanged(nameof(CanPrev));
                }
                else
                {
                    ErrorText = errorMessage;
                }
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
            }
            // Reached after success, a reported failure or an exception, because the catch does
            // not rethrow.
            IsUpdating = false;
        }
    }
}
