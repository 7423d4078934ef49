/*
 * Lists the Guardant dongles found on the machine as the first wizard stage, and lets the user
 * move on once one is chosen. InitializeAsync queries GuardantUpdate for every DongleNumber
 * program number off the UI thread and wraps each found id in a GuardantInfoViewModel. It then
 * adds them all to Dongles in one batch on the UI thread and clears Searching. A dongle becomes
 * SelectedDongle when its LicenseData changes, which also drives CanNext and ShowDongleInfo. Next
 * hands that dongle's DongleInfo to FirstStageViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using GuardantShared;
using NetVideo.Guardant.Domain;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant;

internal class GuardantListViewModel : StageViewModel
{
    private bool _canNext;
    private bool _showDongleInfo;
    private bool _searching;

    private GuardantInfoViewModel _selectedDongle;

    public override bool CanNext
    {
        get => _canNext;
        set => this.RaiseAndSetIfChanged(ref _canNext, value);
    }
        
    public override bool CanPrev { get; set; } = true;

    public bool ShowDongleInfo
    {
        get => _showDongleInfo;
        set => this.RaiseAndSetIfChanged(ref _showDongleInfo, value);
    }

    public bool Searching
    {
        get => _searching;
        set => this.RaiseAndSetIfChanged(ref _searching, value);
    }

    public GuardantInfoViewModel SelectedDongle
    {
        get => _selectedDongle;
        set
        {
            // Clearing the selection disposes the previously selected view model, but replacing it
            // with another dongle does not.
            if (_selectedDongle != null && value == null)
                _selectedDongle.Dispose();
            
            this.RaiseAndSetIfChanged(ref _selectedDongle, value);
            // CanNext follows the selection, so the next command is enabled only while a dongle is
            // selected.
            CanNext = _selectedDongle != null;
        }
    }

    public ObservableCollection<GuardantInfoViewModel> Dongles { get; }

    public GuardantListViewModel(IStage prevStage) : base(prevStage)
    {
        ShowDongleInfo = false;
        // Starts true so the view shows the search state before InitializeAsync has run.
        Searching = true;
        Dongles = [];
    }

    public async Task InitializeAsync()
    {
        try
        {
            Searching = true;
            // Cast<byte> unboxes each enum value, so it works only while DongleNumber's underlying
            // type is byte. Otherwise it throws InvalidCastException. Distinct drops the aliases.
            var programNumbers = Enum.GetValues(typeof(DongleNumber)).Cast<byte>().Distinct();
            // Results are collected here and added to the bound collection only inside the
            // dispatcher call below, so Dongles changes only on the UI thread.
            List<GuardantInfoViewModel> newItems = [];
            foreach (var programNumber in programNumbers)
            {
                // The out value is discarded, and only the returned ids are used.
                foreach (var id in GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, programNumber))
                {
                    GuardantInfoViewModel vm = new GuardantInfoViewModel(new DongleInfo(new DongleId(id), (DongleNumber)programNumber));
                    // This subscription is how a dongle becomes the selection: a change to its
                    // LicenseData property selects it.
                    vm.PropertyChanged += DongleInfoOnPropertyChanged;
                    newItems.Add(vm);
                }
            }

            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                foreach (var newItem in newItems)
                {
                    Dongles.Add(newItem);
                }

                Searching = false;
            });
        }
        catch (Exception ex)
        {
            // The search is over: the list shows that no key was found.
            Dispatcher.UIThread.Post(() => Searching = false);
            // Failures are appended to log.txt in the working directory, which is created first if
            // missing.
            if (!File.Exists("log.txt")) 
                File.Create("log.txt").Dispose();
            
            File.AppendAllText("log.txt", ex.Message);
            File.AppendAllText("log.txt", ex.StackTrace);
        }
    }

    private void DongleInfoOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // All other property changes of a dongle are ignored.
        if (e.PropertyName == nameof(GuardantInfoViewModel.LicenseData))
        {
            if (sender is GuardantInfoViewModel vm)
            {
                SelectedDongle = vm;
                // Raises a LicenseData change on the list stage itself, so bindings on this view
                // model re-read it.
                this.RaisePropertyChanged(nameof(GuardantInfoViewModel.LicenseData));
                ShowDongleInfo = SelectedDongle?.LicenseData != null;
            }
        }
    }

    public override IStage Next()
    {
        // Hides the info panel before leaving. A null result (no selection) makes
        // MainGuardantUpdateViewModel close the wizard.
        ShowDongleInfo = false;
        if (SelectedDongle != null)
            return new FirstStageViewModel(this, SelectedDongle.DongleInfo);

        return null;
    }
}
