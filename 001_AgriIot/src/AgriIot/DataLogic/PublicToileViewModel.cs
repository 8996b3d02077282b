/*
 * Loads every point of one device from the API as soon as the view model is constructed and
 * exposes the result for binding. The constructor starts LoadPoints without awaiting it, so
 * ModelResult stays null until the request returns and its setter raises the change. Each returned
 * point is copied field by field into a PointDataModel in PublicToileData.
 */
using System.Collections.Generic;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 公厕设备页面模型:加载设备的全部点位
    /// </summary>
    public class PublicToileViewModel : ViewModelBase
    {
        private EntityResult<PublicToileData> m_modelResult;

        public PublicToileViewModel(int deviceId)
        {
            LoadPoints(deviceId);
        }

        /// <summary>
        /// 请求结果(Result.ToileListDatas 为点位列表)
        /// </summary>
        public EntityResult<PublicToileData> ModelResult
        {
            get => m_modelResult;
            set
            {
                m_modelResult = value;
                RaisePropertyChanged("ModelResult");
            }
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller. The catch here is the
        /// only handling: on failure ModelResult keeps its old value and a short alert is shown.
        /// </summary>
        private async void LoadPoints(int deviceId)
        {
            try
            {
                var res = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                var data = new PublicToileData();
                // A non-zero status or a null Result still produces a ModelResult whose point list
                // is empty, so the page can read Status and Msg.
                if (res.Status == 0 && res.Result != null)
                {
                    foreach (var point in res.Result)
                    {
                        data.ToileListDatas.Add(new PointDataModel
                        {
                            Id = point.Id,
                            Name = point.Name,
                            SignalType = point.SignalType,
                            DataType = point.DataType,
                            RwMode = point.RwMode,
                            Value = point.Value,
                            Unit = point.Unit,
                            UpdateTime = point.UpdateTime
                        });
                    }
                }
                ModelResult = new EntityResult<PublicToileData> { Status = res.Status, Msg = res.Msg, Result = data };
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }

    /// <summary>
    /// 公厕设备的点位
    /// </summary>
    public class PublicToileData
    {
        /// <summary>
        /// Getter-only and initialized here, so the list is never null and callers add to it
        /// instead of replacing it.
        /// </summary>
        public List<PointDataModel> ToileListDatas { get; } = new List<PointDataModel>();
    }
}
