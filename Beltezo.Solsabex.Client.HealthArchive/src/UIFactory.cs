/*
 * Hands out the editor controls of the health-archive screens, creating each on first request and
 * returning the same instance afterwards, so state one caller leaves on a control is seen by the
 * next. A few getters reconfigure the cached control before returning it: the diabetes and
 * blood-pressure editors reset their data, and the follow-up editor gets its class set.
 * GetArchiveContrl maps a lower-cased table name to one of these getters and returns the result as
 * an IArchiveContrl. Requesting the follow-up manager also queues background-priority work on the
 * UI dispatcher that pre-builds the record, check and follow-up editors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 负责页面的加载
    /// </summary>
    public class UIFactory
    {
        /// <summary>
        /// Signature used to queue DoMyTask on the dispatcher.
        /// </summary>
        private delegate void DoTask();

        /// <summary>
        /// Cached editors stay null until their getter is first called and are not cleared
        /// afterwards. The exception is the flow-detail form, which is replaced on each request.
        /// </summary>
        SickArchiveManager _sickArchiveManager;
        SickArchiveRecordNew _SickArchiveRecordNew;
        DiabetesFollowUp _DiabetesFollowUp;
        FollowUpInfoNew _FollowUpInfoNew;
        HealthCheckRecord _HealthCheckRecord;
        HighBloodPressureFollowUp _HighBloodPressureFollowUp;
        MentalArchiveFollowUpNew _MentalArchiveFollowUpNew;
        MentalArchiveRecordNew _MentalArchiveRecordNew;
        SelfAssessRecord _SelfAssessRecord;
        SickRecipeView _SickRecipeView;
        /// <summary>
        /// 问题视图
        /// </summary>
        ProblemMasterFreeForm _ProblemMasterFreeForm;
        /// <summary>
        /// 问题流程诊疗记录
        /// </summary>
        ProblemFlowDetailFreeForm _ProblemFlowDetailFreeForm;
        /// <summary>
        /// 问题飞行记录单
        /// </summary>
        ProblemSoapDetailFreeForm _ProblemSoapDetailFreeForm;

        /// <summary>
        /// 获取随访管理控件
        /// </summary>
        /// <returns></returns>
        public SickArchiveManager GetSickArchiveManagerUI()
        {
            if (_sickArchiveManager == null)
                _sickArchiveManager = new SickArchiveManager();

            // NewFollowNo is set back to 0 on every request, whether the manager is new or cached.
            _sickArchiveManager.NewFollowNo = 0;
            // The thread only posts DoMyTask to the UI dispatcher and then ends. The controls
            // themselves are built on the UI thread, since WPF controls belong to the thread that
            // creates them.
            Thread td = new Thread(new ThreadStart(Start));
            td.IsBackground = true;
            td.Start();

            return _sickArchiveManager;
        }

        /// <summary>
        /// 获取慢病建档详情
        /// </summary>
        /// <returns></returns>
        public SickArchiveRecordNew GetSickArchiveRecord()
        {
            if (_SickArchiveRecordNew == null)
                _SickArchiveRecordNew = new SickArchiveRecordNew();

            return _SickArchiveRecordNew;
        }

        /// <summary>
        /// 获取糖尿病管理详情
        /// </summary>
        /// <returns></returns>
        public DiabetesFollowUp GetDiabetesFollowUp()
        {
            // A cached editor is reset so that the previous patient's data does not show again; a
            // new one needs no reset.
            if (_DiabetesFollowUp == null)
                _DiabetesFollowUp = new DiabetesFollowUp();
            else
                _DiabetesFollowUp.ReSetData();

            return _DiabetesFollowUp;
        }

        /// <summary>
        /// 默认获取常规随访
        /// </summary>
        /// <returns></returns>
        public FollowUpInfoNew GetFollowUpInfoNew()
        {
            if (_FollowUpInfoNew == null)
                _FollowUpInfoNew = new FollowUpInfoNew();

            // Class 1 is the default here. Because the instance is shared, this replaces any class
            // set through the other overload.
            _FollowUpInfoNew._followupClass = 1;

            return _FollowUpInfoNew;
        }

        public FollowUpInfoNew GetFollowUpInfoNew(double followUpClass)
        {
            if (_FollowUpInfoNew == null)
                _FollowUpInfoNew = new FollowUpInfoNew();

            // The given class stays on the shared instance until the next call to either overload.
            _FollowUpInfoNew._followupClass = followUpClass;

            return _FollowUpInfoNew;
        }

        /// <summary>
        /// 获取健康体检表
        /// </summary>
        /// <returns></returns>
        public HealthCheckRecord GetHealthCheckRecord()
        {
            if (_HealthCheckRecord == null)
                _HealthCheckRecord = new HealthCheckRecord();

            return _HealthCheckRecord;
        }

        /// <summary>
        /// 获取高血压管理详情
        /// </summary>
        /// <returns></returns>
        public HighBloodPressureFollowUp GetHighBloodPressureFollowUp()
        {
            if (_HighBloodPressureFollowUp == null)
                _HighBloodPressureFollowUp = new HighBloodPressureFollowUp();
            else
                _HighBloodPressureFollowUp.ResetData();

            return _HighBloodPressureFollowUp;
        }

        /// <summary>
        /// 获取精神病管理详情
        /// </summary>
        /// <returns></returns>
        public MentalArchiveFollowUpNew GetMentalArchiveFollowUpNew()
        {
            if (_MentalArchiveFollowUpNew == null)
                _MentalArchiveFollowUpNew = new MentalArchiveFollowUpNew();

            return _MentalArchiveFollowUpNew;
        }

        /// <summary>
        /// 获取精神病建档计划详情
        /// </summary>
        /// <returns></returns>
        public MentalArchiveRecordNew GetMentalArchiveRecordNew()
        {
            if (_MentalArchiveRecordNew == null)
                _MentalArchiveRecordNew = new MentalArchiveRecordNew();

            return _MentalArchiveRecordNew;
        }

        /// <summary>
        /// 获取诊断详细单
        /// </summary>
        /// <returns></returns>
        public ProblemMasterFreeForm GetProblemMasterFreeForm()
        {
            if (_ProblemMasterFreeForm == null)
                _ProblemMasterFreeForm = new ProblemMasterFreeForm();

            return _ProblemMasterFreeForm;
        }

        /// <summary>
        /// 获取问题流程诊疗详情
        /// </summary>
        /// <returns></returns>
        public ProblemFlowDetailFreeForm GetProblemFlowDetailFreeForm(string problemCode)
        {
            string strXAML = string.Empty;

            // The layout XAML is fetched from the service on every call without exception
            // wrapping, so a failed call reaches the caller unchanged.
            strXAML = Beltezo.Client.Proxy.ServiceProxy<IServiceHygiene, string>.Create(x => x.GetFlowContentXAML(problemCode));

            // Unlike the other getters, this one builds a new form each time and replaces the
            // cached one, because the form's content depends on the problem code.
            _ProblemFlowDetailFreeForm = new ProblemFlowDetailFreeForm();
            _ProblemFlowDetailFreeForm.CreateContentControl(strXAML);

            return _ProblemFlowDetailFreeForm;
        }
        
        /// <summary>
        /// 获取问题飞行记录
        /// </summary>
        /// <returns></returns>
        public ProblemSoapDetailFreeForm GetProblemSoapDetailFreeForm()
        {
            if(_ProblemSoapDetailFreeForm==null)
                _ProblemSoapDetailFreeForm = new ProblemSoapDetailFreeForm();

            return _ProblemSoapDetailFreeForm;
        }

        /// <summary>
        /// 获取处方详细单
        /// </summary>
        /// <returns></returns>
        public SickRecipeView GetSickRecipeDetail()
        {
            if (_SickRecipeView == null)
                _SickRecipeView = new SickRecipeView();

            return _SickRecipeView;
        }

        /// <summary>
        /// 获取自测详细单
        /// </summary>
        /// <returns></returns>
        public SelfAssessRecord GetSelfAssessDetail()
        {
            if (_SelfAssessRecord == null)
                _SelfAssessRecord = new SelfAssessRecord();

            return _SelfAssessRecord;
        }

        public IArchiveContrl GetArchiveContrl(string ctrlName)
        {
            // The name is lowered first, so matching ignores case. A null name throws before the
            // switch, and an unknown name raises a ClientException. Each editor returned here must
            // implement IArchiveContrl.
            switch (ctrlName.ToLower())
            {
                case "zyhygiene.hygiene_sick_archive_record":
                    return this.GetSickArchiveRecord();
                case "zyhygiene.hygiene_sick_medical_record":
                    return this.GetHealthCheckRecord();
                case "zyhygiene.hygiene_problem_master":
                    return this.GetProblemMasterFreeForm();
                case "zyhygiene.hygiene_problem_soap_detail":
                    return this.GetProblemSoapDetailFreeForm();
                case "zyhygiene.hygiene_sick_followup_record":
                    // Uses the parameterless overload, so the follow-up editor returned here
                    // always has class 1.
                    return this.GetFollowUpInfoNew();
                case "zyhygiene.hygiene_sick_mental_record":
                    return this.GetMentalArchiveRecordNew();
                case "zyhygiene.hygiene_mental_followup_record":
                    return this.GetMentalArchiveFollowUpNew();
                case "zydisp.all_recipe_view":
                    return this.GetSickRecipeDetail();
                case "zyhygiene.hygiene_sick_assess_record":
                    return this.GetSelfAssessDetail();
                default:
                    throw new ClientException("错误的控件类型");
            }
        }

        private void Start()
        {
            
            // Background priority lets the dispatcher finish higher-priority work, such as showing
            // the returned manager, before the editors are built.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new DoTask(DoMyTask));
            
        }
        void DoMyTask()
        {
            // Creating these early means later requests return a control that already exists.
            this.GetSickArchiveRecord();
            this.GetHealthCheckRecord();
            // Only creates the follow-up editor; an existing one keeps the class a caller set.
            if (_FollowUpInfoNew == null) this.GetFollowUpInfoNew();
        }
    }
}
