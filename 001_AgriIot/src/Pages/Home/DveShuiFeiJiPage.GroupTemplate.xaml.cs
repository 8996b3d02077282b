/*
 * Builds the list-cell template that shows a group's Name above its ComCode, and a selector that
 * gives leaf groups and groups with children different templates.
 */
using AgriIot.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    /// <summary>
    ///     农田分组 页面
    /// </summary>
    public partial class DveShuiFeiJiPage : ContentPage
    {
        private DataTemplate CreateGroupItemTemplate()
        {
            // The factory runs once per cell instance, so each cell gets its own labels and
            // bindings.
            return new DataTemplate(() =>
            {
                var lblName = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bound against the cell's item, so the text follows that item's Name property.
                lblName.SetBinding(Label.TextProperty, "Name");

                // The 5-unit top margin spaces the code line below the name.
                var lblCode = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                lblCode.SetBinding(Label.TextProperty, "ComCode");

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.White
                };
                layout.Children.Add(lblName);
                layout.Children.Add(lblCode);

                var cell = new ViewCell { View = layout };

                // Each cell gets its own scope, so lookups of lbl_name and lbl_code on a cell
                // return that cell's labels.
                var scope = new NameScope();
                NameScope.SetNameScope(cell, scope);
                ((INameScope)scope).RegisterName("lbl_name", lblName);
                ((INameScope)scope).RegisterName("lbl_code", lblCode);

                return cell;
            });
        }
    }

    /// <summary>
    /// 农田分组按照分行展示
    /// </summary>
    public class GroupDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HaschildTemplate { get; set; }
        public DataTemplate UnhaschildTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is DevGroup dev)
            {
                // A leaf group gets UnhaschildTemplate; a group with children gets
                // HaschildTemplate.
                return dev.IsLeaf ? UnhaschildTemplate : HaschildTemplate;
            }
            // Items that are not DevGroup, including null, fall back to the leaf template.
            return UnhaschildTemplate;
        }
    }
}
