using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, global::AgriIot.Serve.IDataUpdatable
    {
    }
}
