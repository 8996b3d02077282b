/*
 * Code-behind for a Xamarin.Forms page that shows a list of task items. The constructor builds the
 * XAML-declared controls, registers the page with WsHttp through the IDataUpdatable interface, and
 * points the list named myList at the item collection of a MyLoadMore instance. LoadDataTemplate
 * returns a template that builds one card per item. Each card is a five-row grid whose labels and
 * spans are bound by property name to the item, so each item needs TaskName, StrStatus,
 * StatusColor, Describe, PeopleInfoName, StartTime and EndTime for every field to show.
 */
using AgriIot.Entity;
using AgriIot.Entity.Patrol;
using AgriIot.Serve;
using AgriIot.View;
using AgriIot.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage,IDataUpdatable
    {
         /// <summary>
         /// Public, so other code can reach the same helper whose ItemSource feeds the list.
         /// </summary>
         public MyLoadMore myLoadMore;
        public PatrolPage()
        {
            // Must run first, because myList is only assigned by the generated XAML loading that
            // happens here, and the later ItemsSource line would otherwise hit null.
            InitializeComponent();
            WsHttp.RegisterMessageUpdate(this);
           

            myLoadMore = new MyLoadMore(false);
            // The list shows whatever collection this helper exposes, so the items to display are
            // added to or removed from that collection.
            myList.ItemsSource = myLoadMore.ItemSource;
          
        }

        public void DataUpdate()
        {
        }

        public DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs again for each cell the list creates, so every card gets its
            // own grid and controls rather than sharing one instance.
            return new DataTemplate(() =>
            {
                // The five rows split the height by star weights 1.5 + 4 × 1 = 5.5, so with 110
                // units of height the title row gets 30 and each other row gets 20. The two fixed
                // columns take 90 and 70, and the middle column takes what is left: a 400-wide
                // cell minus 20 padding and 2 × 5 spacing leaves 370, so it gets 210.
                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition{Height=new GridLength(1.5, GridUnitType.Star)},
                        new RowDefinition{Height=GridLength.Star},
                        new RowDefinition{Height=GridLength.Star},
                        new RowDefinition{Height=GridLength.Star},
                        new RowDefinition{Height=GridLength.Star},
                    },
                    ColumnDefinitions =
                    {   new ColumnDefinition{Width=new GridLength(90)},
                        new ColumnDefinition{Width=GridLength.Star},
                        new ColumnDefinition{Width=new GridLength(70)},
                    }
                }; 
                Label TaskName = new Label
                {
                    TextColor = Color.Black,
                    FontSize= 15,
                    VerticalTextAlignment= TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(TaskName, 0);
                Grid.SetColumn(TaskName, 0);
                // Spans columns 0 and 1, leaving column 2 of the title row for the status label.
                Grid.SetColumnSpan(TaskName, 2);
                TaskName.SetBinding(Label.TextProperty, new Binding("TaskName"));

                Label CheckState = new Label
                {
                    FontSize = 15,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                };
                Grid.SetRow(CheckState, 0);
                Grid.SetColumn(CheckState, 2);
                CheckState.SetBinding(Label.TextProperty, new Binding("StrStatus")); //巡检状态
                // Both the text and the text colour come from the item, so the status wording and
                // its colour change together.
                CheckState.SetBinding(Label.TextColorProperty, new Binding("StatusColor"));

                #region 图标
                Image Icon = new Image
                {
                    Margin = new Thickness(0, 3),
                    Source = global::Xamarin.Forms.ImageSource.FromFile("task_default.png"),                 
                    Aspect= Aspect.Fill,
                };
                Grid.SetRow(Icon, 1);
                Grid.SetColumn(Icon, 0);
                // The icon fills rows 1 to 3 of the fixed 90-wide column, which leaves row 4 of
                // that column empty.
                Grid.SetRowSpan(Icon, 3);
                #endregion
                Label Describe = new Label
                {
                    MaxLines=1,
                    TextColor = Color.Black,
                    FontSize = 15,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = new FormattedString
                   {
                        Spans =
                        {
                            new Span{ Text="任务描述：",
                            TextColor=Color.Gray},
                                new Span()
                    }
                },
                };
                Grid.SetRow(Describe, 1);
                Grid.SetColumn(Describe, 1);
                Grid.SetColumnSpan(Describe, 2);
                // Index 1 is the empty second span from the initializer above; the first span
                // stays a fixed gray caption. The "{0}" format passes the value through string
                // formatting, so a value that is not a string still shows as text.
                Describe.FormattedText.Spans[1].SetBinding(Span.TextProperty, "Describe", stringFormat: "{0}");//利用段格式实现文本
                Label person = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 15,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text="执行人：",
                            TextColor=Color.Gray},
                                new Span()
                    }
                },
                };
                Grid.SetRow(person, 2);
                Grid.SetColumn(person, 1);
                Grid.SetColumnSpan(person, 2);
                // Same caption-plus-bound-span pattern, bound to the item's PeopleInfoName.
                person.FormattedText.Spans[1].SetBinding(Span.TextProperty, "PeopleInfoName", stringFormat: "{0}");//利用段格式实现文本
                Label PTime = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text="预计开始时间：",
                            TextColor=Color.Gray},
                                new Span()
                    }
                },
                };
                Grid.SetRow(PTime, 3);
                Grid.SetColumn(PTime, 1);
                Grid.SetColumnSpan(PTime, 2);
                // StartTime is shown with its default string form, because "{0}" sets no date or
                // number format.
                PTime.FormattedText.Spans[1].SetBinding(Span.TextProperty, "StartTime", stringFormat: "{0}");//利用段格式实现文本
                Label ETime = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text="预计结束时间：",
                            TextColor=Color.Gray},
                                new Span()
                    }
                },
                };
                Grid.SetRow(ETime, 4);
                Grid.SetColumn(ETime, 1);
                Grid.SetColumnSpan(ETime, 2);
                // EndTime uses the same default formatting as StartTime.
                ETime.FormattedText.Spans[1].SetBinding(Span.TextProperty, "EndTime", stringFormat: "{0}");//利用段格式实现文本
                #region
                // Scale 0.5 draws the image at half size around its centre after layout, so it
                // takes less visible space than the cell it is given.
                Image arrow = new Image
                {
                    Scale = 0.5,
                    Source = global::Xamarin.Forms.ImageSource.FromFile("more_gray.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions=LayoutOptions.EndAndExpand,
                };
                Grid.SetRow(arrow, 1);
                Grid.SetColumn(arrow, 2);
                // Rows 1 to 3 of column 2 are also covered by the description, assignee and
                // start-time labels, so the arrow shares that area with their text.
                Grid.SetRowSpan(arrow, 3);

                #endregion
                grid.Children.Add(TaskName);
                grid.Children.Add(CheckState);
                grid.Children.Add(Icon);
                grid.Children.Add(Describe);
                grid.Children.Add(person);
                grid.Children.Add(PTime);
                grid.Children.Add(ETime);
                // Children added later are drawn above earlier ones, so the arrow sits on top of
                // any label text it overlaps.
                grid.Children.Add(arrow);          
                return new ViewCell() { View = grid };
            });                
        }
    }
}
