/*
 * Adds nothing to PatrolViewModel; it always passes exactly three names, which get Ids 1 to 3 with
 * the first selected.
 */
namespace AgriIot.ViewModels
{
    /// <summary>
    /// 专家技术页的三个分段选项
    /// </summary>
    public class ExpertFunctionViewModel : PatrolViewModel
    {
        public ExpertFunctionViewModel(string firstName, string secondName, string thirdName)
            : base(firstName, secondName, thirdName)
        {
        }
    }
}
