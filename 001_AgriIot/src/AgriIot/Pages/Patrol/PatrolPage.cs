/*
 * Numbers the two segmentation techniques a patrol task may use, starting at 1.
 */
namespace AgriIot.Pages.Patrol
{
    public enum Task_Technology_Enum
    {
        Task_Seg_Dunbanliang = 1, //  顿百粮的分割技术
        Task_Seg_Nongcunju = 2,//   农村据的分割技术
    }
}
