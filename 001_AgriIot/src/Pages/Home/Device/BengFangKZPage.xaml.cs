/*
 * Runs a pump-house controller screen. The full constructor loads the app configuration, fills the
 * first CollectionView in Stack_Layout from a server request, subscribes to messages and starts a
 * background polling loop. Each pass of the loop asks the server for the device's collected data,
 * posts the result to a socket micro-service, and on success hands a DevicePayModel to
 * DatePushViewModel.Instance. OnDisappearing stops the loop and unsubscribes, and OnAppearing
 * starts both again; the fields currentDeviceId, isActive and pollGeneration carry this state
 * between those handlers and the loop. The valve handlers each send a command for the device id
 * held by indicatorViewModel.Instance, turn their switch back off and show an error on failure.
 */
using AgriIot.DataCore.Common.DataResult;
using AgriIot.DataCore.Common.Models;
using AgriIot.DataCore.Rops.DeviceRepo;
using AgriIot.Pages.Home.BengFang;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 泵房控制器
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        /// <summary>
        /// Set only by the parameterized constructor; every request method reads
        /// appConfig.DeviceHelp.Github, so they all need the page to be built through that
        /// constructor.
        /// </summary>
        private AppConfigModel appConfig = null;
        /// <summary>
        /// Kept so OnAppearing can restart polling for the same device; it stays null on a page
        /// made with the parameterless constructor, and OnAppearing then starts nothing.
        /// </summary>
        private string currentDeviceId = null;
        /// <summary>
        /// True while the message subscription and a polling loop are running; OnAppearing checks
        /// it so it does not start a second loop on top of a running one.
        /// </summary>
        private bool isActive = false;
        /// <summary>
        /// Generation token for the polling loop: GetDataCache copies it at start and keeps looping
        /// only while the copy still matches. For example, the constructor's loop copies 0,
        /// OnDisappearing raises the field to 1 and that loop ends, and the next OnAppearing starts
        /// a loop that copies 1.
        /// </summary>
        private int pollGeneration = 0;

        #region 页面创建及关闭事件处理
        /// <summary>
        /// Only builds the XAML; no configuration, device id, subscription or polling is set up on
        /// this path.
        /// </summary>
        public BengFangKZPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 页面创建方法
        /// </summary>
        ///<param name="deviceId">设备Id</param>
        ///<param name="deviceName">设备名称</param>
        ///<param name="disCorDeviceIdList">关联的设备列表</param>
        public BengFangKZPage(string deviceId, string deviceName, string disCorDeviceIdList="")
        {
            InitializeComponent();
            appConfig = AppFileConfig.LoadAppConfig();
            // Create_CollectionView_Data is async void and is not awaited, so the constructor
            // carries on at once and the list appears only when the server reply arrives.
            Create_CollectionView_Data(deviceId, disCorDeviceIdList);//创建视图数据

            this.lblTitle.Text = deviceName;
            //获取对象的值/触发刷新页面显示的方法
            SubscribesToMsg(deviceId);
            currentDeviceId = deviceId;
            // Set here so that the first OnAppearing after construction sees the page as active
            // and does not subscribe or poll a second time.
            isActive = true;

            //首次打开页面时，需要获取实时采集数据，并触发
            GetDataCache(deviceId);

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only true after OnDisappearing has cleared isActive, so only a page that returns to
            // view restarts here.
            if (!isActive && currentDeviceId != null)
            {
                isActive = true;
                SubscribesToMsg(currentDeviceId);
                GetDataCache(currentDeviceId);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            isActive = false;
            // Raising the generation ends the running loop at its next condition check, which
            // comes only after its pending requests and delay finish. If the page reappears within
            // that time, the new loop copies the new value and the old one still exits, so only
            // one loop continues past its check.
            pollGeneration++;
            UnsubscribesOfMsg();//销毁消息订阅
        }
        #endregion

        #region 服务器获取最新采集数据
        /// <summary>
        /// 获取服务器发布的采集数据
        /// </summary>
        /// <param name="deviceId"></param>
        private async void GetDataCache(string deviceId)
        {
            // The request describes the device's data block (AllCount 24, DtuAddress "1") and is
            // rebuilt only once, then sent again on every pass of the loop.
            Sever_ApiResult sever_ApiResult = new Sever_ApiResult();
            TongXinModel tongXin = new TongXinModel();//业务数据对象
            tongXin.DeviceID = deviceId;
            tongXin.AllCount = 24;
            tongXin.DtuAddress = "1";

            ToTongXinDevModel tongXinModel = new ToTongXinDevModel();
            tongXinModel.Github = appConfig.DeviceHelp.Github;
            tongXinModel.Model = tongXin;

            string roPrefixName = "WeiChuan";//10-16DI  17-32DO
            string StorageProName = "SP_SetStContByDtuId12";

            // Copied once; the loop below compares this copy with the live field before each pass.
            int generation = pollGeneration;
            while (generation == pollGeneration)
            {

                // First stage: the server is called with the fixed prefix and stored-procedure
                // name; its RetData feeds the second stage only when the status is Success.
                sever_ApiResult = await AjaxService.TongXinDeviceData(roPrefixName, StorageProName, tongXinModel);
                if (sever_ApiResult.Status == ErrorCode.Success)
                {
                    DevicePayModel deviceDataMsg = new DevicePayModel();
                    deviceDataMsg.DeviceId = deviceId;

                    //获取通讯模块解析数据
                    HttpResponse httpResponseD = await XamarinHttpToosClient.PostData_Seting("SetStContByDtuId_2ForFirstWC", "", appConfig.DeviceHelp.Github + ConstKeys.MicroService_tcpSocket + "/api/", sever_ApiResult.RetData.ToString());
                    // The socket micro-service call above posted the first reply's RetData, turned
                    // to a string, to Github + MicroService_tcpSocket + "/api/"; its reply is
                    // converted here and overwrites sever_ApiResult, so this second status alone
                    // decides whether the push below happens.
                    sever_ApiResult = XamarinHttpToosClient.WCResultToStr(httpResponseD);
                    if (sever_ApiResult.Status == ErrorCode.Success)
                    {
                        #region 

                        // The DevicePayModel handed over has only DeviceId set, taken from the
                        // method's parameter.
                        DatePushViewModel.Instance.SetDeviceData(deviceDataMsg);

                        #endregion

                    }
                }

                // Runs on every pass, whether the stages succeeded or failed, so failed requests
                // are retried at the same pace; the generation check follows this delay, so after
                // OnDisappearing the loop can still finish one pass.
                await Task.Delay(ConstKeys.CollerFor_apiServiceDelayTime);
            }
        }
        #endregion

        #region 打开关闭电磁阀/电灌站控制
        /// <summary>
        /// 1号电磁阀开打命令
        /// </summary>
        private async void OpenThisHandle_1()
        {
            // Shows the spinner, sends one command for valve 1, then stops the spinner and turns
            // the switch off on both outcomes, so the switch acts as a one-shot trigger rather
            // than showing the valve state.
            this.indicator_1.IsRunning = true;
            Sever_ApiResult sever_ApiResult = new Sever_ApiResult();
            TongXinModel tongXin = new TongXinModel();//业务数据对象
            // The target comes from indicatorViewModel.Instance.CurrentDeviceId, not from this
            // page's currentDeviceId field.
            tongXin.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
            tongXin.GovAddress = "40017";
            tongXin.AllCount = 1;
            tongXin.DtuAddress = "1";

            ToTongXinDevModel tongXinModel = new ToTongXinDevModel();
            tongXinModel.Github = appConfig.DeviceHelp.Github;
            tongXinModel.Model = tongXin;

            sever_ApiResult = await AjaxService.TongXinDataCommand(tongXinModel);

            // The command reply is converted before its Status is read; only the converted status
            // picks the branch.
            sever_ApiResult = XamarinHttpToosClient.WCResultToStr(sever_ApiResult);//转换
            if (sever_ApiResult.Status == ErrorCode.Success)
            {
                this.indicator_1.IsRunning = false;
                ((Switch)this.sw_open_1.Children[1]).IsToggled = false;
            }
            else
            {
                this.indicator_1.IsRunning = false;
                // On failure the open-error text from AjaxService is shown; the switch is still
                // reset just after, like in the success branch.
                ErrorContent errorContent = new ErrorContent(AjaxService.OpenErrorContent);
                errorContent.ShowMessage();

                ((Switch)this.sw_open_1.Children[1]).IsToggled = false;
                return;
            }

        }

        /// <summary>
        /// 1号电磁阀关闭命令
        /// </summary>
        public async void CloseThisHandle_1()
        {
            // Same pattern as the valve 1 open handler but with its own GovAddress, and it can
            // send a second command after the first succeeds.
            this.indicator_1.IsRunning = true;
            Sever_ApiResult sever_ApiResult = new Sever_ApiResult();
            TongXinModel tongXin = new TongXinModel();//业务数据对象
            tongXin.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
            tongXin.GovAddress = "40019";
            tongXin.AllCount = 1;
            tongXin.DtuAddress = "1";

            ToTongXinDevModel tongXinModel = new ToTongXinDevModel();
            tongXinModel.Github = appConfig.DeviceHelp.Github;
            tongXinModel.Model = tongXin;

            sever_ApiResult = await AjaxService.TongXinDataCommand(tongXinModel);

            sever_ApiResult = XamarinHttpToosClient.WCResultToStr(sever_ApiResult);//转换
            if (sever_ApiResult.Status == ErrorCode.Success)
            {
                this.indicator_1.IsRunning = false;
                ((Switch)this.sw_close_1.Children[1]).IsToggled = false;

                #region 关闭电灌站总阀1
                // The second command is sent only when the first one succeeded and
                // TwoElecPackCode.GetTrueValue() is true; if the first fails, the else branch
                // below reports it and nothing more is sent.
                if (indicatorViewModel.Instance.CurrentModel.TwoElecPackCode.GetTrueValue())
                {
                    Sever_ApiResult sever_ApiResult_ = new Sever_ApiResult();
                    TongXinModel tongXin_ = new TongXinModel();//业务数据对象
                    tongXin_.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
                    tongXin_.GovAddress = "40022";
                    tongXin_.AllCount = 1;
                    tongXin_.DtuAddress = "1";

                    ToTongXinDevModel tongXinModel_ = new ToTongXinDevModel();
                    tongXinModel_.Github = appConfig.DeviceHelp.Github;
                    tongXinModel_.Model = tongXin_;

                    sever_ApiResult_ = await AjaxService.TongXinDataCommand(tongXinModel_);

                    sever_ApiResult_ = XamarinHttpToosClient.WCResultToStr(sever_ApiResult_);//转换
                    // A failure here shows the close error even though the first close command was
                    // already accepted; the switch is turned off in both cases.
                    if (sever_ApiResult_.Status == ErrorCode.Success)
                    {
                        this.indicator_1.IsRunning = false;
                        ((Switch)this.sw_close_1.Children[1]).IsToggled = false;
                    }
                    else
                    {
                        this.indicator_1.IsRunning = false;
                        ErrorContent errorContent_ = new ErrorContent(AjaxService.CloseErrorContent);
                        errorContent_.ShowMessage();

                        ((Switch)this.sw_close_1.Children[1]).IsToggled = false;
                        return;
                    }
                }
                #endregion
            }
            else
            {
                this.indicator_1.IsRunning = false;
                ErrorContent errorContent = new ErrorContent(AjaxService.CloseErrorContent);
                errorContent.ShowMessage();

                ((Switch)this.sw_close_1.Children[1]).IsToggled = false;
                return;
            }

        }

        /// <summary>
        /// 2号电磁阀开打命令
        /// </summary>
        private async void OpenThisHandle_2()
        {
            // Mirrors the valve 1 open handler, using indicator_2, sw_open_2 and its own
            // GovAddress.
            this.indicator_2.IsRunning = true;
            Sever_ApiResult sever_ApiResult = new Sever_ApiResult();
            TongXinModel tongXin = new TongXinModel();//业务数据对象
            tongXin.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
            tongXin.GovAddress = "40021";
            tongXin.AllCount = 1;
            tongXin.DtuAddress = "1";

            ToTongXinDevModel tongXinModel = new ToTongXinDevModel();
            tongXinModel.Github = appConfig.DeviceHelp.Github;
            tongXinModel.Model = tongXin;

            sever_ApiResult = await AjaxService.TongXinDataCommand(tongXinModel);

            sever_ApiResult = XamarinHttpToosClient.WCResultToStr(sever_ApiResult);//转换
            if (sever_ApiResult.Status == ErrorCode.Success)
            {
                this.indicator_2.IsRunning = false;
                ((Switch)this.sw_open_2.Children[1]).IsToggled = false;
            }
            else
            {
                this.indicator_2.IsRunning = false;
                ErrorContent errorContent = new ErrorContent(AjaxService.OpenErrorContent);
                errorContent.ShowMessage();

                ((Switch)this.sw_open_2.Children[1]).IsToggled = false;
                return;
            }

        }

        /// <summary>
        /// 2号电磁阀关闭命令
        /// </summary>
        public async void CloseThisHandle_2()
        {
            // Mirrors the valve 1 close handler for valve 2, using indicator_2, sw_close_2 and its
            // own GovAddresses for both commands.
            this.indicator_2.IsRunning = true;
            Sever_ApiResult sever_ApiResult = new Sever_ApiResult();
            TongXinModel tongXin = new TongXinModel();//业务数据对象
            tongXin.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
            tongXin.GovAddress = "40023";
            tongXin.AllCount = 1;
            tongXin.DtuAddress = "1";

            ToTongXinDevModel tongXinModel = new ToTongXinDevModel();
            tongXinModel.Github = appConfig.DeviceHelp.Github;
            tongXinModel.Model = tongXin;

            sever_ApiResult = await AjaxService.TongXinDataCommand(tongXinModel);

            sever_ApiResult = XamarinHttpToosClient.WCResultToStr(sever_ApiResult);//转换
            if (sever_ApiResult.Status == ErrorCode.Success)
            {
                this.indicator_2.IsRunning = false;
                ((Switch)this.sw_close_2.Children[1]).IsToggled = false;

                #region 关闭电灌站总阀2
                // As for valve 1, the second command runs only after the first succeeded and when
                // TwoElecPackCode.GetTrueValue() is true.
                if (indicatorViewModel.Instance.CurrentModel.TwoElecPackCode.GetTrueValue())
                {
                    Sever_ApiResult sever_ApiResult_ = new Sever_ApiResult();
                    TongXinModel tongXin_ = new TongXinModel();//业务数据对象
                    tongXin_.DeviceID = indicatorViewModel.Instance.CurrentDeviceId;
                    tongXin_.GovAddress = "40024";
                    tongXin_.AllCount = 1;
                    tongXin_.DtuAddress = "1";

                    ToTongXinDevModel tongXinModel_ = new ToTongXinDevModel();
                    tongXinModel_.Github = appConfig.DeviceHelp.Github;
                    tongXinModel_.Model = tongXin_;

                    sever_ApiResult_ = await AjaxService.TongXinDataCommand(tongXinModel_);

                    sever_ApiResult_ = XamarinHttpToosClient.WCResultToStr(sever_ApiResult_);//转换
                    if (sever_ApiResult_.Status == ErrorCode.Success)
                    {
                        this.indicator_2.IsRunning = false;
                        ((Switch)this.sw_close_2.Children[1]).IsToggled = false;
                    }
                    else
                    {
                        this.indicator_2.IsRunning = false;
                        ErrorContent errorContent_ = new ErrorContent(AjaxService.CloseErrorContent);
                        errorContent_.ShowMessage();

                        ((Switch)this.sw_close_2.Children[1]).IsToggled = false;
                        return;
                    }
                }
                #endregion
            }
            else
            {
                this.indicator_2.IsRunning = false;
                ErrorContent errorContent = new ErrorContent(AjaxService.CloseErrorContent);
                errorContent.ShowMessage();

                ((Switch)this.sw_close_2.Children[1]).IsToggled = false;
                return;
            }

        }
        #endregion

        #region 切换电磁阀，返回List List<DeviceModel> OpenDevList

        /// <summary> 
        /// 切换电磁阀路经，返回设备List
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="disCorDeviceIdList"></param>
        private async void Create_CollectionView_Data(string deviceId, string disCorDeviceIdList)
        {
            // Asks the server for the objects linked to this controller and binds the reply
            // straight to the first child of Stack_Layout, which must be a CollectionView for the
            // cast to work.
            Sever_ApiResult apiResult = new Sever_ApiResult();
            apiFromCsRequest request = new apiFromCsRequest();

            //第一步：获取泵站关联对象
            /*
             Par1：控制器Id
            */
            request.DevId = deviceId;
            request.ApikeyAttribute = "devIot4";
            request.ActionMethod = ApiConstKeys.POSTApiFromCs1;
            request.ActionRoute = ApiConstKeys.MicroService_devIot4;
            request.ToGithub = appConfig.DeviceHelp.Github;
            request.RetType = "List";//返回list列表格式

            // On Success, RetData becomes the ItemsSource as it is; on failure ConstKeys.OpenApi
            // is shown and the list keeps whatever source it had.
            apiResult = await XamarinHttpToosClient.PostData_Seting(request);
            if (apiResult.Status == ErrorCode.Success)
            {
                ((CollectionView)this.Stack_Layout.Children[0]).ItemsSource = apiResult.RetData;
            }
            else
            {
                ErrorContent errorContent = new ErrorContent(ConstKeys.OpenApi);
                errorContent.ShowMessage();

                return;
            }
        }

        /// <summary>
        /// Registers the controller's own id with indicatorViewModel first, then any linked ids;
        /// LoadingOneId runs even when the list is empty and only the error message is shown.
        /// </summary>
        public void CreateThisHandleData(string deviceId, string disCorDeviceIdList)
        {

            indicatorViewModel.Instance.LoadingOneId(deviceId);//第一个是本身


            //泵站关联概念模型 使用静态属性文件，传入的值是以","分割的一串数字，第一个是程控阀的
            if (!string.IsNullOrEmpty(disCorDeviceIdList))
            {
                // Entries are passed on exactly as split, with no trimming, so "12, 34" yields
                // "12" and " 34".
                string[] strArray = OperationList2(disCorDeviceIdList);

                indicatorViewModel.Instance.LoadingCorDevices(strArray);
            }
            else
            {
                ErrorContent errorContent = new ErrorContent("通讯解析" + "方法中的参数为空");
                errorContent.ShowMessage();
            }
        }

        /// <summary>
        /// 切换电磁阀-本地测试-无论什么数据
        /// </summary>
        private void CreateOpenDevList()
        {
            // Builds ten entries, i from 1 through 10, each with a new Guid as id and a name made
            // of i and the suffix, for example "3电磁阀".
            for (int i = 1; i < 11; i++)
            {
                DeviceModel device = new DeviceModel
                {
                    DeviceId = Guid.NewGuid().ToString(),
                    DeviceName = i.ToString() + "电磁阀"
                };

                OpenDevList.Add(device);
            }

            // The same list object is given to indicatorViewModel and to the CollectionView below.
            indicatorViewModel.Instance.LoadingDevices(OpenDevList);

            ((CollectionView)this.Stack_Layout.Children[0]).ItemsSource = OpenDevList;
        }
        #endregion

        /// <summary>
        /// 将字符串分割成数组
        /// OperationList2("123,345,567")[0]="123";
        /// </summary>
        /// <param name="list">字符串，分割符号,</param>
        /// <returns></returns>
        public static string[] OperationList2(string list)
        {
            // Split keeps empty entries: "1,,2" gives three items with an empty middle one, and ""
            // gives one empty item; a null argument throws NullReferenceException.
            string[] strArray = list.Split(',');
            return strArray;
        }
    }
}
