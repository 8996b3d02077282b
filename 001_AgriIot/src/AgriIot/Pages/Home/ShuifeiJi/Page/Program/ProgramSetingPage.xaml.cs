using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class ProgramSetingPage : ContentPage, AgriIot.Serve.IDataUpdatable
    {
    }
}
