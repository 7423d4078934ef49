/*
 * Header-and-content control that adds one styled property holding a ReactiveUI command, so
 * markup, styles or bindings can attach a command to the control.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using ReactiveUI;

namespace DominationLicenseUpdater.Views.Guardant
{
    public class DongleHeaderedContentControl : HeaderedContentControl
    {
        /// <summary>
        /// Registered with a null default, no inheritance to child elements, and one-way binding as
        /// the default mode.
        /// </summary>
        public static readonly StyledProperty<IReactiveCommand> CloseDongleInfoViewProperty =
            AvaloniaProperty.Register<DongleHeaderedContentControl, IReactiveCommand>(
                nameof(CloseDongleInfoView), null, false, BindingMode.OneWay
                );

        public IReactiveCommand CloseDongleInfoView
        {
            get => GetValue(CloseDongleInfoViewProperty);
            set => SetValue(CloseDongleInfoViewProperty, value);
        }

    }
}
