/*
 * Turns app model objects into JSON strings and JSON response text back into typed models, mostly
 * through Newtonsoft.Json's static JsonConvert with no per-call settings. The class implements
 * IDescriablize, and the assembly attribute registers it with Xamarin.Forms' DependencyService, so
 * shared code reaches this Android implementation through the interface. The class has no fields
 * and no member depends on another, so calls can come in any order. Most members are one-line
 * wrappers that let JsonConvert's exceptions for malformed or mismatched text reach the caller.
 * The Try* members catch those failures and report them as false, and one member writes an Android
 * WebView cookie.
 */
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Android.Webkit;
using static AgriIot.Common.ComConstants;

[assembly: Xamarin.Forms.Dependency(typeof(AgriIot.Droid.Impl.DescriablizeJson))]

namespace AgriIot.Droid.Impl
{
    /// <summary>
    /// Holds no state, so one instance handed out by DependencyService can serve every caller with
    /// no setup or teardown. The typed Serialize* and Descriablize* members differ only in their
    /// parameter or return type, which limits what callers pass or receive.
    /// </summary>
    public class DescriablizeJson : IDescriablize
    {
        /// <summary>
        /// Uses Newtonsoft defaults, or global JsonConvert.DefaultSettings if the app sets them. A
        /// null value gives the text null rather than throwing. The typed Serialize* members below
        /// make the same call with a narrower parameter.
        /// </summary>
        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Narrowing the parameter to IotIgnoreInput does not change the output, which follows that
        /// type's public properties and any JSON attributes on it, exactly as SerializeObject
        /// would.
        /// </summary>
        public string SerializeObjectIgnoreInputAlarm(IotIgnoreInput input)
        {
            return JsonConvert.SerializeObject(input);
        }

        public string SerializeObjectStringFromProgramCommandObject(DRANOROProgramCommandInput input)
        {
            return JsonConvert.SerializeObject(input);
        }


        public string SerializeObjectStringFromPostLedPointsObject(LedPointInput input)
        {
            return JsonConvert.SerializeObject(input);

        }
        public string SerializeObjectPostUserPasswordObject(PasswordInput input)
        {
            return JsonConvert.SerializeObject(input);
        }
        /// <summary>
        /// The config is sent bare here, but DescriablizeDRANOROWfmConfigFromJson reads it back
        /// inside an EntityResult wrapper, so a round trip is not symmetric.
        /// </summary>
        public string SerializeObjectStringFromDRANOROWfmConfigObject(SystemConfig config)
        {
            return JsonConvert.SerializeObject(config);
        }
        public string SerializeObjectStringFromDRANOROValvePointObject(DRANOROValvePointInput dranoroDevice)
        {
            return JsonConvert.SerializeObject(dranoroDevice);
        }

        public string SerializeObjectStringFromDRANOROGatewayDeviceObject(DRANORODeviceInput dranoroDevice)
        {
            return JsonConvert.SerializeObject(dranoroDevice);
        }

        public string SerializeObjectStringFromDRANOROGatewayObject(DRANOROGateway dranoRoGateway)
        {
            return JsonConvert.SerializeObject(dranoRoGateway);
        }

        public string SerializeObjectStringFromRoundProgramObject(RoundingProgram program)
        {
            return JsonConvert.SerializeObject(program);
        }

        public string SerializeObjectStringFromCommonProgramObject(DRANOROCommonProgram program)
        {
            return JsonConvert.SerializeObject(program);
        }

        public string SerializeObjectStringFromDRANOROTriggerObject(DRANOROTrigger dranoRoTrigger)
        {
            return JsonConvert.SerializeObject(dranoRoTrigger);
        }

        public string SerializeObjectStringFromDRANOROLandObject(DRANOROLand dranoRoLand)
        {
            return JsonConvert.SerializeObject(dranoRoLand);
        }

        public string SerializeObjectStringFromFormulaObject(Formula formula)
        {
            return JsonConvert.SerializeObject(formula);
        }

        public string SerializeObjectStringFromRoundGroupObject(DRANORORoundingGroup dranoRoRoundingGroup)
        {
            return JsonConvert.SerializeObject(dranoRoRoundingGroup);
        }

        public string SerializeObjectPostMapLocationObject(IotMapLocation input)
        {
            return JsonConvert.SerializeObject(input);
        }

        public string SerializeObjectPostEnableInputObject(EnableInput input)
        {
            return JsonConvert.SerializeObject(input);
        }
        public string SerializeObjectPostUserInputObject(UserInput input)
        {
            return JsonConvert.SerializeObject(input);
        }

        public string SerializeObjectPostTriggerInputObject(TriggerInput input)
        {
            return JsonConvert.SerializeObject(input);
        }

        public string SerializeObjectHandleInputAlarm(IotHandleInput input)
        {
            return JsonConvert.SerializeObject(input);
        }

        public string SerializeObjectGradeInputAlarm(IotGradeInput input)
        {
            return JsonConvert.SerializeObject(input);
        }

        /// <summary>
        /// Puts the path in a FileType's Type property instead of serializing the string itself.
        /// The result is therefore a JSON object carrying the path as a member, not a bare quoted
        /// string.
        /// </summary>
        public string SerializeObjectFileType(string filepath)
        {
            var dict = new FileType() { Type = filepath };
            return JsonConvert.SerializeObject(dict);
        }
        /// <summary>
        /// A list serializes as a JSON array, so an empty list gives [] and a null list gives null.
        /// </summary>
        public string SerializeObjectStringFromPostPointsObject(List<PostPoints> points)
        {
            return JsonConvert.SerializeObject(points);
        }

        /// <summary>
        /// Pairs with DescriablizeEntityLandInputJson, which reads the same IotLandInput type back
        /// but only from inside an EntityResult wrapper.
        /// </summary>
        public string SerializeObjectIotLandToStringObject(IotLandInput land)
        {
            return JsonConvert.SerializeObject(land);
        }
        /// <summary>
        /// 将字符串解析为Object
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public T DeserializeObject<T>(string json)
        {
            // T is chosen at the call site. JSON members with no matching property on T are
            // ignored, and T's properties absent from the text keep their constructed values. Text
            // that is the JSON literal null gives default(T). Malformed or type-mismatched text
            // throws a Newtonsoft exception that is not caught here.
            return JsonConvert.DeserializeObject<T>(json);
        }

        public Id4Result DescriablizeTokenFromJson(string json)
        {
            // The null start value is overwritten at once, so the method returns exactly what
            // JsonConvert produces, including null for JSON null; later members that use this
            // pattern behave the same.
            Id4Result id4Result = null;
            id4Result = JsonConvert.DeserializeObject<Id4Result>(json);
            return id4Result;
        }


        public ArrayResult<DeviceGroup> DescriablizeEntityDeviceGroupFromJson(string json)
        {
            var rows = JsonConvert.DeserializeObject<ArrayResult<DeviceGroup>>(json);
            return rows;
        }



        /// <summary>
        /// PageResult, not ArrayResult, is the wrapper here, so the response text must match
        /// PageResult's shape or the paging members stay at their defaults.
        /// </summary>
        public PageResult<IotRecord> DescriablizePageAlarmFromJson(string json)
        {
            PageResult<IotRecord> rows = null;
            rows = JsonConvert.DeserializeObject<PageResult<IotRecord>>(json);
            return rows;
        }

        public EntityResult<IotRecordEx> DescriablizeAlarmRecordsFromJson(string json)
        {
            EntityResult<IotRecordEx> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotRecordEx>>(json);
            return rows;
        }

        public ArrayResult<IotAlarm> DescriablizeRealTimeAlarmFromJson(string json)
        {
            ArrayResult<IotAlarm> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotAlarm>>(json);
            return rows;
        }
        public ArrayResult<DeviceGroupBrif> DescriablizeSubDeviceGroupsFromJson(string json)
        {
            ArrayResult<DeviceGroupBrif> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceGroupBrif>>(json);
            return rows;
        }
        public PageResult<TimingProgramBrif> DescriablizeTimingProgramBrifsFromJson(string json)
        {
            PageResult<TimingProgramBrif> rows = null;
            rows = JsonConvert.DeserializeObject<PageResult<TimingProgramBrif>>(json);
            return rows;
        }
        /// <summary>
        /// Reads a bare Result with no typed payload, for responses that only report the outcome of
        /// a change.
        /// </summary>
        public Result DescriablizeModifyResultFromJson(string json)
        {
            Result rows = null;
            rows = JsonConvert.DeserializeObject<Result>(json);
            return rows;
        }

        public ArrayResult<DevicePoint> DescriablizeDevicePointsFromJson(string json)
        {
            ArrayResult<DevicePoint> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DevicePoint>>(json);
            return rows;

        }
        public ArrayResult<IotLand> DescriablizeIotLandArrayFromJson(string json)
        {
            ArrayResult<IotLand> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotLand>>(json);
            return rows;
        }

        public EntityResult<User> DescriablizeEntityUserFromJson(string json)
        {
            EntityResult<User> entityResult = null;
            entityResult = JsonConvert.DeserializeObject<EntityResult<User>>(json);
            return entityResult;
        }
        /// <summary>
        /// The name mentions PageResult, but the target is ArrayResult&lt;IotDeviceType&gt;, so the
        /// text must have the array wrapper's shape.
        /// </summary>
        public ArrayResult<IotDeviceType> DescriablizePageResultDeviceTypeGroupsFromJson(string json)
        {
            ArrayResult<IotDeviceType> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotDeviceType>>(json);
            return rows;
        }
        public ArrayResult<DeviceBrif> DescriablizeArrayDeviceStatusFromJson(string json)
        {
            ArrayResult<DeviceBrif> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceBrif>>(json);
            return rows;
        }
        public ArrayResult<IotDevice> DescriablizeDeviceTypesFromJson(string json)
        {
            ArrayResult<IotDevice> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotDevice>>(json);
            return rows;
        }
        /// <summary>
        /// DescriablizePointExFromJson produces the same ArrayResult&lt;IotDevicePoint&gt;, so
        /// either member gives identical results for the same text.
        /// </summary>
        public ArrayResult<IotDevicePoint> DescriablizeDevicePointsGroupsFromJson(string json)
        {
            ArrayResult<IotDevicePoint> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotDevicePoint>>(json);
            return rows;
        }

        public ArrayResult<IotMapLand> DescriablizeIotMapLandsFromJson(string json)
        {
            ArrayResult<IotMapLand> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotMapLand>>(json);
            return rows;
        }
        /// <summary>
        /// Expects a JSON array of arrays of numbers. For example, [[1.5,2.0],[3.0,4.0]] gives two
        /// rows of two doubles. Rows may differ in length because the result is jagged, and a
        /// non-numeric element throws.
        /// </summary>
        public double[][] DescriablizeRegion(string regins)
        {
            double[][] rows = null;
            rows = JsonConvert.DeserializeObject<double[][]>(regins);
            return rows;
        }

        public EntityResult<IotVideo> DescriablizeEntityVideoFromJson(string json)
        {
            EntityResult<IotVideo> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotVideo>>(json);
            return rows;
        }

        public ArrayResult<VideoBrif> DescriablizeArrayVideoBrifFromJson(string json)
        {
            ArrayResult<VideoBrif> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<VideoBrif>>(json);
            return rows;
        }
        public ResultType DeserializeResultTypeFromJson(string json)
        {
            ResultType result = null;
            result = JsonConvert.DeserializeObject<ResultType>(json);
            return result;
        }
        /// <summary>
        /// Same target type as DescriablizeWaterFertilizerControlPointsFromJson, so the two are
        /// interchangeable for the same text.
        /// </summary>
        public ArrayResult<PointIdentity> DescriablizeEntityIotPointIdentitiesFromJson(string json)
        {
            ArrayResult<PointIdentity> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<PointIdentity>>(json);
            return rows;
        }
        public ArrayResult<DeviceTypeGroup> DescriablizeDeviceTypeGroupsFromJson(string json)
        {
            ArrayResult<DeviceTypeGroup> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceTypeGroup>>(json);
            return rows;
        }

        public ArrayResult<IotPoint> DescriablizeArrayPointFromJson(string json)
        {
            ArrayResult<IotPoint> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotPoint>>(json);
            return rows;
        }

        /// <summary>
        /// EntityResult wraps a single IotDevice, while DescriablizeDeviceTypesFromJson reads an
        /// array of the same type, so the two must not be swapped.
        /// </summary>
        public EntityResult<IotDevice> DescriablizeEntityDeviceFromJson(string json)
        {
            EntityResult<IotDevice> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotDevice>>(json);
            return rows;
        }

        /// <summary>
        /// Returns the deserialized object directly, with the same behaviour as the members that
        /// first assign it to a local.
        /// </summary>
        public EntityResult<TzDeviceEx> DescriablizeTZDeviceFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TzDeviceEx>>(json);
        }
        public EntityResult<TzGatewayEx> DescriablizeDevicegatewayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TzGatewayEx>>(json);
        }
        /// <summary>
        /// The generic argument makes the wrapper's payload deserialize as RegeocodeModel, so the
        /// response text must follow the Gaode wrapper's shape, not the app's own ArrayResult or
        /// EntityResult.
        /// </summary>
        public GaodeMapLocationResult<RegeocodeModel> DescriablizeGaoDeMapLocalModelFromJson(string json)
        {
            GaodeMapLocationResult<RegeocodeModel> rows = null;
            rows = JsonConvert.DeserializeObject<GaodeMapLocationResult<RegeocodeModel>>(json);
            return rows;
        }
        #region 巡田任务
        /// <summary>
        /// Reads a list of patrol tasks, while DescriablizeEntryFarmPatrolResultFromJson reads a
        /// single patrol result in an EntityResult.
        /// </summary>
        public ArrayResult<IotPatrolTask> DescriablizeArrayFarmPatrolTaskFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotPatrolTask>>(json);
        }
        public ArrayResult<IotPatrolResult> DescriablizeArrayFarmPatrolResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotPatrolResult>>(json);
        }
        #endregion
        #region 农事
        public ArrayResult<IotGrowCycle> DescriablizeArrayFarmGrowCycleFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotGrowCycle>>(json);
        }
        /// <summary>
        /// Same IotGrowCycle model as the array member above, but wrapped as a single entity, so
        /// text holding an array here fails to deserialize.
        /// </summary>
        public EntityResult<IotGrowCycle> DescriablizeArrayFarmGrowCycleEntryFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotGrowCycle>>(json);
        }
        /// <summary>
        /// The target type is APKFileModel, not an image-specific model, so callers read the
        /// response through APKFileModel's members. DescriablizeAlarmFileImageFromJson uses
        /// ImageFileModel instead.
        /// </summary>
        public APKFileModel DescriablizeFileImageFromJson(string json)
        {
            return JsonConvert.DeserializeObject<APKFileModel>(json);
        }
        public EntityResult<IotGrowData> DescriablizeArrayFarmGrowDataEntryFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotGrowData>>(json);
        }
        #endregion
        #region 地图

        public ArrayResult<IotMapDevice> DescriablizeDeviceArrayIotMapDeviceResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotMapDevice>>(json);
        }
        public ArrayResult<IotMapVideo> DescriablizeArrayMapVideosFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotMapVideo>>(json);
        }

        #endregion

        #region 联动
        /// <summary>
        /// 反序列化联动数据
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public PageResult<LinkageBrif> DescriablizeArrayLinkageBrifFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<LinkageBrif>>(json);
        }
        /// <summary>
        /// Pairs with SerializeObjectPostLinkagesObject: an IotLink is sent bare but comes back
        /// inside EntityResult.
        /// </summary>
        public EntityResult<IotLink> DescriablizeLinkByIdFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotLink>>(json);
        }
        /// <summary>
        /// Produces the same type as DescriablizeDevicePointsGroupsFromJson.
        /// </summary>
        public ArrayResult<IotDevicePoint> DescriablizePointExFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotDevicePoint>>(json);
        }

        #endregion

        #region 轮灌
        /// <summary>
        /// 反序列化轮灌的数据
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public PageResult<IotRoundingProgramBrif> DescriablizeRoundPlansGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<IotRoundingProgramBrif>>(json);
        }

        #endregion
        #region 地块
        /// <summary>
        /// Reading IotLandInput, the type that SerializeObjectIotLandToStringObject sends, lets
        /// fetched land data be edited and posted back without mapping between models.
        /// </summary>
        public EntityResult<IotLandInput> DescriablizeEntityLandInputJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotLandInput>>(json);
        }


        #endregion
        #region 农机
        public ArrayResult<IotMechine> DescriablizeArrayMechinesFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotMechine>>(json);
        }
        public EntityResult<IotMechineInfo> DescriablizeEntryMechineInfoFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotMechineInfo>>(json);
        }
        public ArrayResult<IotHistoryInput> DescriablizeArrayMachineHistoryPatrolFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotHistoryInput>>(json);
        }
        public ArrayResult<IotWorkModel> DescriablizeArrayMachineWorkDataFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotWorkModel>>(json);
        }
        #endregion
        #region 触发器
        public PageResult<IotTrigger> DescriablizePageTriggersFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<IotTrigger>>(json);
        }

        #endregion
        #region 消息中心
        /// <summary>
        /// Exceptions from malformed or mismatched text are swallowed, so the method returns false
        /// with model null. Text that is the JSON literal null returns true with model null, so a
        /// caller that checks only the bool still has to test model.
        /// </summary>
        public bool TryDescriablizePushStatusMesssage(string json, out MessagePushStatus model)
        {
            try
            {
                model = JsonConvert.DeserializeObject<MessagePushStatus>(json);
                return true;
            }
            catch
            {
            }
            // Reached only after an exception. The out parameter must be assigned on every path,
            // so it is set to null before returning false.
            model = null;
            return false;
        }

        /// <summary>
        /// Reads the push text as a loose dictionary, not a typed model, and looks up only
        /// deviceId, pointId, value and time. Other keys are ignored, and the caller's type decides
        /// how value is read.
        /// </summary>
        public bool TryDescriablizePointMessage(string json, MessageType type, out MessagePushModelAnalog model)
        {
            try
            {
                // With default settings, Newtonsoft fills the dictionary with long for integers,
                // double for decimals, string for text, bool for true or false, and DateTime for
                // ISO date strings. Nested objects and arrays become JObject and JArray.
                Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                // An Unknown type skips model creation and falls through to the false return even
                // when the JSON parsed, so the message is rejected before any key is read.
                if (type != MessageType.Unknown)
                {
                    // Convert.ToInt32 accepts a long, double, bool or numeric string. For example,
                    // deviceId 12 gives 12, 7.5 rounds to 8 and 6.5 to 6 by banker's rounding, and
                    // a value beyond int range throws OverflowException. A missing key throws
                    // KeyNotFoundException. The catch turns both exceptions into false.
                    model = new MessagePushModelAnalog()
                    {
                        DeviceId = Convert.ToInt32(dict["deviceId"]),
                        PointId = Convert.ToInt32(dict["pointId"]),
                    };
                    // Only AnalogInput copies value, as text. A double 23.5 becomes 23.5 written
                    // with the current culture's decimal separator. A JSON null value makes
                    // ToString throw, so the whole message is rejected. Other known types leave
                    // Value unset.
                    if (type == MessageType.AnalogInput)
                    {
                        model.Value = dict["value"].ToString();
                    }
                    // Convert.ToString gives an empty string for a null time instead of throwing.
                    // An ISO date string was already parsed to DateTime, so the text stored here
                    // is that DateTime formatted by the current culture, not the original
                    // characters.
                    model.Time = Convert.ToString(dict["time"]);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached for an Unknown type or after any exception, so model is null whenever the
            // method returns false.
            model = null;
            return false;
        }

        #endregion
        public ArrayResult<IotLiaisons> DescriablizeLiaisonArrayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotLiaisons>>(json);
        }

        /// <summary>
        /// ResultString is a separate target from Result and ResultType, so callers must pick the
        /// member that matches the response's payload shape.
        /// </summary>
        public ResultString DeserializeResultStringFromJson(string json)
        {
            ResultString result = null;
            result = JsonConvert.DeserializeObject<ResultString>(json);
            return result;
        }

        public EntityResult<IotTriggerInputEntity> DescriablizeTriggerInputEntityFromJson(string json)
        {
            EntityResult<IotTriggerInputEntity> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotTriggerInputEntity>>(json);
            return rows;
        }

        public EntityResult<IotMapLocation> DescriablizeEntityMapLocationFromJson(string json)
        {
            EntityResult<IotMapLocation> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotMapLocation>>(json);
            return rows;
        }
        public ArrayResult<Protocol> DescriablizeIotProtocolFromJson(string json)
        {
            ArrayResult<Protocol> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<Protocol>>(json);
            return rows;
        }

        public ArrayResult<DataTempletBrif> DescriablizeIotDataTempateBrifFromJson(string json)
        {
            ArrayResult<DataTempletBrif> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DataTempletBrif>>(json);
            return rows;
        }


        /// <summary>
        /// Same target type as DescriablizePageResultDeviceTypeFromJson, so the two give identical
        /// results for the same text.
        /// </summary>
        public ArrayResult<DeviceType> DescriablizeWaterFertilizerDeviceTypeFromJson(string json)
        {
            ArrayResult<DeviceType> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceType>>(json);
            return rows;
        }
        public ArrayResult<DeviceWithPoints> DescriablizeWaterFertilizerDevicePointsFromJson(string json)
        {
            ArrayResult<DeviceWithPoints> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceWithPoints>>(json);
            return rows;
        }

        public PageResult<IotDeviceIdentity> DescriablizeWaterFertilizerGatewayDeviceBrifFromJson(string json)
        {
            PageResult<IotDeviceIdentity> rows = null;
            rows = JsonConvert.DeserializeObject<PageResult<IotDeviceIdentity>>(json);
            return rows;
        }
        public ArrayResult<DRANOROValvePoint> DescriablizeDeviceValvePointsFromJson(string json)
        {
            ArrayResult<DRANOROValvePoint> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROValvePoint>>(json);
            return rows;
        }
        public ArrayResult<Formula> DescriablizeWaterFertilizerFormulaFromJson(string json)
        {
            ArrayResult<Formula> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<Formula>>(json);
            return rows;
        }

        /// <summary>
        /// Shares the target type with DescriablizeEntityIotPointIdentitiesFromJson.
        /// </summary>
        public ArrayResult<PointIdentity> DescriablizeWaterFertilizerControlPointsFromJson(string json)
        {
            ArrayResult<PointIdentity> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<PointIdentity>>(json);
            return rows;
        }

        /// <summary>
        /// The config arrives inside EntityResult, while
        /// SerializeObjectStringFromDRANOROWfmConfigObject sends it bare, so the payload has to be
        /// taken out of the wrapper before it is edited and sent again.
        /// </summary>
        public EntityResult<SystemConfig> DescriablizeDRANOROWfmConfigFromJson(string json)
        {
            EntityResult<SystemConfig> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<SystemConfig>>(json);
            return rows;
        }
    
        /// <summary>
        /// The name mentions PageResult, but this returns ArrayResult&lt;DeviceType&gt;, the same
        /// as DescriablizeWaterFertilizerDeviceTypeFromJson.
        /// </summary>
        public ArrayResult<DeviceType> DescriablizePageResultDeviceTypeFromJson(string json)
        {
            ArrayResult<DeviceType> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DeviceType>>(json);
            return rows;
        }

        public ArrayResult<DRANOROAlarm> DescriablizeDRANOROAlarmsFromJson(string json)
        {
            ArrayResult<DRANOROAlarm> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROAlarm>>(json);
            return rows;
        }

        /// <summary>
        /// Reads the same DRANORORoundingGroup type that SerializeObjectStringFromRoundGroupObject
        /// writes, but as an array inside ArrayResult.
        /// </summary>
        public ArrayResult<DRANORORoundingGroup> DescriablizeDRANORORoundingProgramGroupsFromJson(string json)
        {
            ArrayResult<DRANORORoundingGroup> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANORORoundingGroup>>(json);
            return rows;
        }
        /// <summary>
        /// 获取水肥网关列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public ArrayResult<DRANOROGatewayBrif> DescriablizeWaterFertilizerDRANOROGatewayBrifFromJson(string json)
        {
            ArrayResult<DRANOROGatewayBrif> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROGatewayBrif>>(json);
            return rows;
        }
        public ArrayResult<DRANOROLand> DescriablizeWaterFertilizerLandsFromJson(string json)
        {
            ArrayResult<DRANOROLand> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROLand>>(json);
            return rows;
        }
        public ArrayResult<DRANOROTrigger> DescriablizeWaterFertilizerTriggersFromJson(string json)
        {
            ArrayResult<DRANOROTrigger> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROTrigger>>(json);
            return rows;
        }

        public ArrayResult<DRANOROLog> DescriablizeWaterFertilizerLogsFromJson(string json)
        {
            ArrayResult<DRANOROLog> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROLog>>(json);
            return rows;
        }
        public ArrayResult<DRANOROValveStatistic> DescriablizeWaterFertilizerDRANOROValveStatisticFromJson(string json)
        {
            ArrayResult<DRANOROValveStatistic> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROValveStatistic>>(json);
            return rows;
        }
        public ArrayResult<DRANOROProgramStatistic> DescriablizeWaterFertilizerDRANOROProgramStatisticFromJson(string json)
        {
            ArrayResult<DRANOROProgramStatistic> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROProgramStatistic>>(json);
            return rows;
        }
        /// <summary>
        /// Unlike the statistic members around it, this expects a single record in EntityResult, so
        /// array-shaped text fails to deserialize.
        /// </summary>
        public EntityResult<DRANOROProgramRecord> DescriablizeWaterFertilizerDRANOROProgramRecordFromJson(string json)
        {
            EntityResult<DRANOROProgramRecord> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<DRANOROProgramRecord>>(json);
            return rows;
        }
        public ArrayResult<DRANOROGateway> DescriablizeWaterFertilizerDRANOROGatewayFromJson(string json)
        {
            ArrayResult<DRANOROGateway> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROGateway>>(json);
            return rows;
        }
        public ArrayResult<DRANOROPointDevice> DescriablizeWaterFertilizerLandDRANOROPointDeviceFromJson(string json)
        {
            ArrayResult<DRANOROPointDevice> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROPointDevice>>(json);
            return rows;
        }

        public ArrayResult<DRANOROCommonProgram> DescriablizeWaterFertilizerCommonProgramsFromJson(string json)
        {
            ArrayResult<DRANOROCommonProgram> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<DRANOROCommonProgram>>(json);
            return rows;
        }

        public ArrayResult<RoundingProgram> DescriablizeWaterFertilizerRoundProgramsFromJson(string json)
        {
            ArrayResult<RoundingProgram> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<RoundingProgram>>(json);
            return rows;
        }

        /// <summary>
        /// The same IotLED model comes as a page here and as a single entity in the next member, so
        /// the text's wrapper shape decides which member fits.
        /// </summary>
        public PageResult<IotLED> DescriablizeLEDPageGroupsFromJson(string json)
        {
            PageResult<IotLED> rows = null;
            rows = JsonConvert.DeserializeObject<PageResult<IotLED>>(json);
            return rows;
        }
        public EntityResult<IotLED> DescriablizeLEDEntityGroupsFromJson(string json)
        {
            EntityResult<IotLED> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotLED>>(json);
            return rows;
        }

        public ArrayResult<LedRegionPoint> DescriablizeLEDRegionsPointsFromJson(string json)
        {
            ArrayResult<LedRegionPoint> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<LedRegionPoint>>(json);
            return rows;
        }
        public PageResult<PointValue> DescriablizePagePointValueFromJson(string json)
        {
            PageResult<PointValue> rows = null;
            rows = JsonConvert.DeserializeObject<PageResult<PointValue>>(json);
            return rows;
        }

        public bool Speech(string content)
        {
            return true;
        }

        public void SetWebViewCookie(string content)
        {
            // CookieManager.Instance is the process-wide Android cookie store that WebViews share.
            // The cookie value is token= followed by content unchanged, set for the URL that
            // ApiClient.ServerUrl returns. Content must not contain characters such as ; that end
            // a cookie value.
            CookieManager.Instance.SetCookie(AgriIot.Api.ApiClient.ServerUrl("http://203.0.113.10:5001//real"), "token=" + content);
        }

        /// <summary>
        /// MessagePushAlarm is read directly, with no ArrayResult or EntityResult wrapper, so the
        /// top level of the text must be the alarm object itself.
        /// </summary>
        public MessagePushAlarm DescriablizeMessageCenterResultFromJson(string json)
        {
            MessagePushAlarm result = null;
            result = JsonConvert.DeserializeObject<MessagePushAlarm>(json);
            return result;
        }

        /// <summary>
        /// 返回泵房信息
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public ArrayResult<IotPumpHouse> DescriablizeArrayResultPumpHouseFromJson(string json)
        {
            ArrayResult<IotPumpHouse> rows = null;
            rows = JsonConvert.DeserializeObject<ArrayResult<IotPumpHouse>>(json);
            return rows;
        }

        public EntityResult<IotPatrolResult> DescriablizeEntryFarmPatrolResultFromJson(string json)
        {
            EntityResult<IotPatrolResult> rows = null;
            rows = JsonConvert.DeserializeObject<EntityResult<IotPatrolResult>>(json);
            return rows;
        }


        /// <summary>
        /// The target is ImageFileModel, a different model from the APKFileModel that
        /// DescriablizeFileImageFromJson uses.
        /// </summary>
        public ImageFileModel DescriablizeAlarmFileImageFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ImageFileModel>(json);
        }

        public ArrayResult<RoundingTS> DescriablizeArrayRoundFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<RoundingTS>>(json);
        }


        public ArrayResult<PointData6> DescriablizeArrayPoint6ResultFromJson(string hson)
        {
            return JsonConvert.DeserializeObject<ArrayResult<PointData6>>(hson);
        }

        public PageResult<DevLinkRecord> DescriablizePageDevLinkRecordValueFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<DevLinkRecord>>(json);
        }

        public ArrayResult<Messagees> DescriablizeMessageesHistGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Messagees>>(json);
        }

        public PageResult<IotDevice> DescriablizePageDeviceChildrenFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<IotDevice>>(json);
        }

        /// <summary>
        /// The payload type is string, so the wrapper's data member should be JSON text. Newtonsoft
        /// converts a number there to its text, but an object or array there throws.
        /// </summary>
        public EntityResult<string> DescriablizeDeviceNetCardFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<string>>(json);
        }

        public VideoInit DescriablizeVideoInitUPJson(string json)
        {
            return JsonConvert.DeserializeObject<VideoInit>(json);
        }

        public VideoToken DescriablizeVideoTokenUPJson(string json)
        {
            return JsonConvert.DeserializeObject<VideoToken>(json);
        }

        /// <summary>
        /// Operation, IotPoint, int and IotFrePoints are the element types of the four timing
        /// members that follow, each read through ArrayResult.
        /// </summary>
        public ArrayResult<Operation> DescriablizeTimingOperationsGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Operation>>(json);
        }
        public ArrayResult<IotPoint> DescriablizeTimingPlanPointsGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotPoint>>(json);
        }
        /// <summary>
        /// 获取详情使用
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public ArrayResult<int> DescriablizeTimingFrepointsGroupsFromJson(string json)
        {
            // Each element must convert to int, and a JSON null element throws because int cannot
            // hold null.
            return JsonConvert.DeserializeObject<ArrayResult<int>>(json);
        }
        /// <summary>
        /// 提交修改数据
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public ArrayResult<IotFrePoints> DescriablizeTimingModifyFrepointsGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<IotFrePoints>>(json);
        }


        /// <summary>
        /// Follows the same pattern as the Gaode member, with its own wrapper and model types, so
        /// text from one service will not fit the other's wrapper.
        /// </summary>
        public AmapLocationResult<AmapLocationModel> DescriablizeAmapLocalModelFromJson(string json)
        {
            AmapLocationResult<AmapLocationModel> rows = null;
            rows = JsonConvert.DeserializeObject<AmapLocationResult<AmapLocationModel>>(json);
            return rows;
        }

        public PageResult<TimingPrograms> DescriablizeTimingProgramGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PageResult<TimingPrograms>>(json);
        }

        public EntityResult<TimingPrograms> DescriablizeEntityTimingProgramGroupFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TimingPrograms>>(json);
        }

        public ArrayResult<TimingItem> DescriablizeArrayTimingItemsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<TimingItem>>(json);
        }

        /// <summary>
        /// A single IotRoundingProgramBrif comes wrapped as an entity here, while
        /// DescriablizeRoundPlansGroupsFromJson reads a page of the same type.
        /// </summary>
        public EntityResult<IotRoundingProgramBrif> DescriablizeRoundInitGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<IotRoundingProgramBrif>>(json);
        }
        /// <summary>
        /// DescriablizeRoundDiverGroupsFromJson produces the same ArrayResult&lt;RoundGroups&gt;.
        /// </summary>
        public ArrayResult<RoundGroups> DescriablizeArrayResultRoundGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<RoundGroups>>(json);
        }

        public ArrayResult<RoundPoints> DescriablizeRoundPointsGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<RoundPoints>>(json);
        }

        public ArrayResult<RoundGroups> DescriablizeRoundDiverGroupsFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<RoundGroups>>(json);
        }

        public EntityResult<AppVersion> DescriablizeEntityAppVersionJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<AppVersion>>(json);
        }
        public EntityResult<DeviceBrif> DescriablizePostAddDevicesResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<DeviceBrif>>(json);
        }
        /// <summary>
        /// Each item in the array wrapper is itself an array of PointValue, so the text nests one
        /// JSON array per item inside the wrapper's list.
        /// </summary>
        public ArrayResult<PointValue[]> DescriablizeArrayPointValuesResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<PointValue[]>>(json);
        }

        /// <summary>
        /// The top level must be a JSON array because the target is a plain List&lt;PestImage&gt;
        /// with no result wrapper, unlike most members here.
        /// </summary>
        public List<PestImage> DescriablizePestImageResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<List<PestImage>>(json);
        }

        /// <summary>
        /// CQResultArray is a separate wrapper from ArrayResult, so text in the app's usual result
        /// shape will not fill it.
        /// </summary>
        public CQResultArray<PointDataModel> DescriablizeEntityChongQingJson(string json)
        {
            return JsonConvert.DeserializeObject<CQResultArray<PointDataModel>>(json);
        }

        public CQResultArray<PestImage1> DescriablizePestImage1ResultFromJson(string json)
        {
            return JsonConvert.DeserializeObject<CQResultArray<PestImage1>>(json);
        }

        public string SerializeObjectStringFromQueryPointsParamsObject(QueryPointsParams pointsParams)
        {
            return JsonConvert.SerializeObject(pointsParams);
        }
        /// <summary>
        /// 格式化成数组字符串
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public string SerializeObjectStringFromIntsObject(List<int> points)
        {
            // A list such as 1, 2, 3 gives the text [1,2,3], an empty list gives [], and null
            // gives null.
            return JsonConvert.SerializeObject(points);
        }

        public string SerializeObjectStringFromGPRSObject(GPRSSendJson model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public ArrayResult<Statistics> DescriablizeStatisticFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Statistics>>(json);
        }

        public ArrayResult<TimeValue> DescriablizeStatisticTimeValueFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<TimeValue>>(json);
        }
        public ArrayResult<DayValue> DescriablizeStatisticDayValueFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<DayValue>>(json);
        }
        /// <summary>
        /// The top level must be a single JSON object, unlike DescriablizePestImageResultFromJson,
        /// which needs an array of the same type.
        /// </summary>
        public PestImage DescriablizeSinglePestImageFromJson(string json)
        {
            return JsonConvert.DeserializeObject<PestImage>(json);
        }

        public GPRSModel DescriablizeGPRSModelFromJson(string json)
        {
            return JsonConvert.DeserializeObject<GPRSModel>(json);
        }

        public string SerializeObjectPostLinkagesObject(IotLink model)
        {
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// The array serializes as a JSON array of LinkPoint objects, and a null array gives null.
        /// </summary>
        public string SerializeObjectPostLinkPointsObject(LinkPoint[] points)
        {
            return JsonConvert.SerializeObject(points);
        }

        /// <summary>
        /// DescriablizeEntityResultTimingProgramInputFromJson reads the same TimingProgramInput
        /// type back inside EntityResult, so an edited program can be posted again without
        /// conversion.
        /// </summary>
        public string SerializeObjectStringFromTimingProgramInputObject(TimingProgramInput program)
        {
            return JsonConvert.SerializeObject(program);
        }

        public EntityResult<TimingProgramView> DescriablizeEntityResultTimingProgramViewFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TimingProgramView>>(json);
        }

        public EntityResult<TimingProgramInput> DescriablizeEntityResultTimingProgramInputFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<TimingProgramInput>>(json);
        }

        /// <summary>
        /// Uses the same dictionary approach as the analog overload. The compiler picks this
        /// overload when the out argument is a MessagePushModelDigital, so the caller's variable
        /// type decides how value is read.
        /// </summary>
        public bool TryDescriablizePointMessage(string json, MessageType type, out MessagePushModelDigital model)
        {
            try
            {
                Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (type != MessageType.Unknown)
                {
                    model = new MessagePushModelDigital()
                    {
                        DeviceId = Convert.ToInt32(dict["deviceId"]),
                        PointId = Convert.ToInt32(dict["pointId"]),
                    };
                    if (type == MessageType.Falg)
                    {
                        // Only the Falg type reads value. A JSON true becomes 1 and false becomes
                        // 0, 1.0 becomes 1, and a null value becomes 0 without throwing. Other
                        // known types leave Value at its default.
                        model.Value = Convert.ToInt32(dict["value"]);
                    }
                    // Time is read as in the analog overload, so a missing key still sends the
                    // method to the false path.
                    model.Time = Convert.ToString(dict["time"]);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Every false return leaves model null, whether the type was Unknown or a key lookup
            // or conversion threw.
            model = null;
            return false;
        }

        /// <summary>
        /// The weather models are not imported, so they are named by a namespace path that resolves
        /// relative to the enclosing AgriIot namespace.
        /// </summary>
        public ArrayResult<Api.Models.Weather.UserModule> DescriablizeUseModulesArrayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Api.Models.Weather.UserModule>>(json);
        }

        public EntityResult<Api.Models.Weather.TodayInfo> DescriablizeStatisticWTTodayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<EntityResult<Api.Models.Weather.TodayInfo>>(json);
        }

        /// <summary>
        /// Each array item is a Forecast7DaysInfoArray, which sits inside ArrayResult like the
        /// other array members.
        /// </summary>
        public ArrayResult<Api.Models.Weather.Forecast7DaysInfoArray> DescriablizeStatisticWT7TodayFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArrayResult<Api.Models.Weather.Forecast7DaysInfoArray>>(json);
        }
    }
}
