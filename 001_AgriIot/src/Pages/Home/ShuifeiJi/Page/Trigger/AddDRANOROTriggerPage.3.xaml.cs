/*
 * Part of a Xamarin.Forms page that builds list rows in code: the static template property wraps a
 * factory method, and each call of that factory yields a ViewCell holding one centered black label
 * bound to the item's Name.
 */
using AgriIot.API;
using AgriIot.Model.Databank.Alarm;
using Plugin.Segmented.Control;
 
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDRANOROTriggerPage : ContentPage
    {
        private string DateTimeFormater = "yyyy年MM月dd日 HH时mm分";

        public AddDRANOROTriggerPage()
        {
            // Loads the compiled XAML layout, which must happen before any named controls are
            // used.
            InitializeComponent();
        }

        /// <summary>
        /// 列表项模板：显示名称
        /// </summary>
        private static DataTemplate NameItemTemplate
        {
            get
            {
                // Each read of the property creates a new DataTemplate instance.
                return new DataTemplate(CreateNameCell);
            }
        }

        /// <summary>
        /// The template calls this once per realized row, so every row gets its own label.
        /// </summary>
        private static object CreateNameCell()
        {
            Label lbl_name = new Label
            {
                StyleId = "lbl_name",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The path "Name" resolves against each row's BindingContext, that is, the list item.
            lbl_name.SetBinding(Label.TextProperty, "Name");

            ViewCell cell = new ViewCell();
            cell.View = lbl_name;
            return cell;
        }

    }
}
