using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SoMove.FirmwareUpdateApplication.ViewModel;

namespace SoMove.FirmwareUpdateApplication.Views
{
    /// <summary>
    /// Result dialog: header, message, an information sign, the per-package results if any, and a
    /// close button bound to the view model's close command.
    /// </summary>
    public class FirmwareTransferResultView : Window
    {
        public FirmwareTransferResultView(FirmwareTransferResultViewModel firmwareTransferResultViewModel)
        {
            DataContext = firmwareTransferResultViewModel;
            firmwareTransferResultViewModel.CloseAction = Close;
            SetBinding(TitleProperty, nameof(FirmwareTransferResultViewModel.FirmwareResultDialogueHeader));
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var information = new TextBlock { Text = "i", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 8, 0) };
            information.SetBinding(VisibilityProperty, new Binding(nameof(FirmwareTransferResultViewModel.ShowInfoDialogueIcon)) { Converter = new BooleanToVisibilityConverter() });
            var message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 480 };
            message.SetBinding(TextBlock.TextProperty, nameof(FirmwareTransferResultViewModel.FirmwareResultDialogueMessage));
            var messageLine = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            messageLine.Children.Add(information);
            messageLine.Children.Add(message);

            var packages = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, MaxHeight = 240 };
            packages.SetBinding(ItemsControl.ItemsSourceProperty, nameof(FirmwareTransferResultViewModel.FirmwarePackagesData));

            var closeButton = new Button { Content = Properties.Resources.Firmware_Update_Close, IsDefault = true, IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            closeButton.SetBinding(Button.CommandProperty, nameof(FirmwareTransferResultViewModel.DialogueViewCloseCommand));

            var content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(messageLine);
            content.Children.Add(packages);
            content.Children.Add(closeButton);
            Content = content;
        }
    }
}
