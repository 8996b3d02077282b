namespace AgriIot.Pages.Alarm
{
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AlarmHistoryPage : ContentPage
    {
    }
}
