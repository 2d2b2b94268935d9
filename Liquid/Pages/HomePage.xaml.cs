/*
 * Runs the home screen. On load it sizes the fermentation tank area from the FERMENT_COUNT setting
 * and reads the valve map and AUTO_MODE. It then fills the view once and starts a 100 ms
 * dispatcher timer whose ticks call updateView. updateView copies scale weight, manual toggles,
 * valve outputs, the running automatic job, the next timed job and each tank's auto stir state
 * into the controls. Click handlers send commands to the static managers, log each action through
 * LogData and toast any returned error; they never set the toggles' checked state, which the next
 * tick overwrites from the managers. Loaded must run before updateView, and Unloaded stops the
 * timer.
 */
using LiquidCore;
using LiquidData;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Liquid.Pages
{
    /// <summary>
    /// HomePage.xaml 的交互逻辑
    /// </summary>
    public partial class HomePage : UserControl
    {
        /// <summary>
        /// Created in UserControl_Loaded and stopped in UserControl_Unloaded. Each load builds a
        /// new timer, so a page shown again after unloading gets a fresh one.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer;
        // 阀门
        private Dictionary<string, int> mValves = null;

        // 模式
        private int mMode = 0;

        // 制料
        private MakeFeedInfoPage vMakeFeedInfo = new MakeFeedInfoPage();

        // 制发酵液
        private MakeFermentInfoPage vMakeFermentInfo = new MakeFermentInfoPage();

        /// <summary>
        /// Only builds the XAML tree. Config, devices and the timer wait for the Loaded event.
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Maps valve names such as WATER or PUMP to the numbers passed to GetNumStatus in
            // updateView. It is null until here, so updateView must not run earlier, and every key
            // read there must exist or that refresh stops at the lookup.
            mValves = ValveData.GetValves();
            // FERMENT_COUNT and AUTO_MODE must be present and parse as integers, since int.Parse
            // below runs outside any try block in this handler.
            Dictionary<string, object> configData = ConfigData.GetByKeys(new List<string>() { "CTRL_ID", "SCALE_ID", "FERMENT_COUNT", "AUTO_MODE" });

            // 发酵罐
            var fermentTankCount = int.Parse(configData["FERMENT_COUNT"].ToString());
            // The two box widths trade off against each other: with no tanks the tank box takes
            // 724 and the ferment box shrinks to zero width.
            if (fermentTankCount == 0)
            {
                vTankBox.Width = 724;
                vFermentBox.Width = 0;
            }
            else if (fermentTankCount == 1)
            {
                // One or two tanks share the same widths and differ only in grid shape: 1×1 for
                // one tank, 2 rows by 1 column for two.
                vTankBox.Width = 380;
                vFermentBox.Width = 330;
                vFermentCount.Rows = 1;
                vFermentCount.Columns = 1;
            }
            else if (fermentTankCount == 2)
            {
                vTankBox.Width = 380;
                vFermentBox.Width = 330;
                vFermentCount.Rows = 2;
                vFermentCount.Columns = 1;
            }
            else
            {
                // Any other count, including 3, 4 or more, gets a 2×2 grid with the ferment box
                // widened. A negative count also lands here, but then skips the visibility loop
                // below.
                vTankBox.Width = 330;
                vFermentBox.Width = 380;
                vFermentCount.Rows = 2;
                vFermentCount.Columns = 2;
            }
            // Shows the first fermentTankCount grid children and collapses the rest; a count of 3
            // leaves children 0–2 visible and collapses child 3. With zero tanks the loop is
            // skipped and the children keep their XAML visibility, which updateView reads to pick
            // the tanks it refreshes.
            if (fermentTankCount > 0)
            {
                for (int i = 0; i < vFermentCount.Children.Count; i++)
                {
                    if (i < fermentTankCount)
                    {
                        vFermentCount.Children[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        vFermentCount.Children[i].Visibility = Visibility.Collapsed;
                    }
                }
            }


            // 模式
            mMode = int.Parse(configData["AUTO_MODE"].ToString());

            // 更新
            updateView();

            // 计时器
            mTimer = new System.Windows.Threading.DispatcherTimer();
            // DispatcherTimer raises Tick on the UI thread, so updateView can set controls
            // directly. The call to updateView just above fills the screen at once instead of
            // waiting for the first tick.
            mTimer.Tick += (object w, EventArgs t) =>
            {
                updateView();
            };
            // 100 ms, so the screen is refreshed about ten times a second, including the countdown
            // and elapsed-time texts.
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            mTimer.Start();
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void updateView()
        {
            // One try covers the whole refresh. Any exception, such as a missing valve key or an
            // index past FermentAutoList, ends this tick at that point, and the later controls
            // keep their previous values until the next tick tries again.
            try
            {
                var scale = DeviceManager.GetScale();
                // A faulted scale shows the fault text instead of a weight. Otherwise the weight
                // gets one decimal, so 12.34 becomes 12.3KG.
                if (scale.IsFault)
                {
                    vScale.Text = "通讯异常";
                }
                else
                {
                    vScale.Text = string.Format("{0:f1}KG", scale.Weight);
                }

                // 手动状态
                vWater.IsChecked = ManualManager.IsRunning && ManualManager.Group == "WATER";
                // Each group toggle is checked only while a manual run is active and Group equals
                // its name, so at most one of these five shows as on at a time.
                vFerment.IsChecked = ManualManager.IsRunning && ManualManager.Group == "FERMENT";
                vChargeBackflow.IsChecked = ManualManager.IsRunning && ManualManager.Group == "CHARGE_BACKFLOW";
                vReflux.IsChecked = ManualManager.IsRunning && ManualManager.Group == "BACKFLOW";
                vTransport.IsChecked = ManualManager.IsRunning && ManualManager.Group == "TRANSPORT";

                // 手动状态
                vStir.IsChecked = ManualManager.IsStir;
                // Stir states are separate flags, not groups, so any of them can show as on
                // together with one group toggle.
                vFermentStir0.IsChecked = ManualManager.IsFermentStir0;
                vFermentStir1.IsChecked = ManualManager.IsFermentStir1;
                vFermentStir2.IsChecked = ManualManager.IsFermentStir2;
                vFermentStir3.IsChecked = ManualManager.IsFermentStir3;

                // 阀门状态
                vValveWater.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["WATER"]);
                // Each valve toggle shows the controller's state for the number stored under that
                // name in mValves; the controller is fetched again for every valve.
                vValveBackflow.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["BACKFLOW"]);
                vValveOut.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["OUT"]);
                vValveTransport.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["TRANSPORT"]);
                vValveFerment.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["FERMENT"]);
                vValvePump.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["PUMP"]);
                vValveIn.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["IN"]);

                // 自动状态
                if (AutoManager.IsRunning)
                {
                    // The function name is shown for any running kind, but only MakeFeed and
                    // MakeFerment fill the step text and the info panel. For another kind, those
                    // keep what an earlier tick set.
                    vAutoName.Text = string.Format("功能：{0}", ViewHelper.GetAutoName(AutoManager.Kind));
                    if (AutoManager.Kind == LiquidCore.Auto.AutoKind.MakeFeed)
                    {
                        // The as cast yields null when Auto is not a MakeFeedAuto, which leads to
                        // the no-step text instead of an exception.
                        LiquidCore.Auto.MakeFeedAuto makeFeed = AutoManager.Auto as LiquidCore.Auto.MakeFeedAuto;
                        if (makeFeed != null)
                        {
                            string extra = string.Empty;
                            // In step 安全检查 a set NextTime is appended as a clock time.
                            // DateTime.MinValue means no time is set, so nothing is appended.
                            if (makeFeed.Step == LiquidCore.Auto.MakeFeedAutoStep.安全检查 && makeFeed.NextTime != DateTime.MinValue)
                            {
                                extra = "[" + makeFeed.NextTime.ToString("HH:mm:ss") + "]";
                            }
                            else if (makeFeed.Step == LiquidCore.Auto.MakeFeedAutoStep.从深水取部分去发酵 || makeFeed.Step == LiquidCore.Auto.MakeFeedAutoStep.从深水取部分去烫煮)
                            {
                                if (makeFeed.IsStart)
                                {
                                    // Remaining seconds are truncated toward zero: with NextTime
                                    // 12.8 s ahead the suffix reads [12秒]. Once NextTime has
                                    // passed, the number goes negative.
                                    extra = "[" + ((int)(makeFeed.NextTime - DateTime.Now).TotalSeconds).ToString() + "秒]";
                                }
                            }
                            vAutoStep.Text = string.Format("步骤：{0}{1}", ViewHelper.GetMakeFeedStep(makeFeed.Step), extra);
                        }
                        else
                        {
                            vAutoStep.Text = "步骤：无";
                        }

                        // The same MakeFeedInfoPage instance is reattached to vData on every tick
                        // and then refreshes its own content through UpdateView.
                        vData.Child = vMakeFeedInfo;
                        vAutoEmpty.Visibility = Visibility.Collapsed;
                        vMakeFeedInfo.UpdateView();
                    }
                    else if (AutoManager.Kind == LiquidCore.Auto.AutoKind.MakeFerment)
                    {
                        // Same null-safe cast as for MakeFeed, here for the fermentation liquid
                        // job.
                        LiquidCore.Auto.MakeFermentAuto makeFerment = AutoManager.Auto as LiquidCore.Auto.MakeFermentAuto;
                        if (makeFerment != null)
                        {
                            string extra = string.Empty;
                            // Only step 开始加发酵水 gets a clock-time suffix, again left out while
                            // NextTime is DateTime.MinValue.
                            if (makeFerment.Step == LiquidCore.Auto.MakeFermentAutoStep.开始加发酵水 && makeFerment.NextTime != DateTime.MinValue)
                            {
                                extra = "[" + makeFerment.NextTime.ToString("HH:mm:ss") + "]";
                            }
                            vAutoStep.Text = string.Format("步骤：{0}{1}", ViewHelper.GetMakeFermentStep(makeFerment.Step), extra);
                        }
                        else
                        {
                            vAutoStep.Text = "步骤：无";
                        }

                        vData.Child = vMakeFermentInfo;
                        vAutoEmpty.Visibility = Visibility.Collapsed;
                        vMakeFermentInfo.UpdateView();
                    }
                    // Suspension shows both as status text and as the checked state of
                    // vAutoSuspend, whose click handler flips it back.
                    if (AutoManager.IsSuspend)
                    {
                        vAutoStatus.Text = "状态：暂停";
                    }
                    else
                    {
                        vAutoStatus.Text = "状态：运行";
                    }
                    vAutoSuspend.IsChecked = AutoManager.IsSuspend;

                    // 启动提示
                    if (AutoManager.Auto != null && AutoManager.Auto.IsStart)
                    {
                        // These three checks treat a null Auto as not started, not skippable and
                        // not in alarm.
                        vAutoStart.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        vAutoStart.Visibility = Visibility.Collapsed;
                    }

                    // 跳过
                    if (AutoManager.Auto != null && AutoManager.Auto.CanSkip())
                    {
                        vAutoSkip.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        vAutoSkip.Visibility = Visibility.Collapsed;
                    }

                    // 异常
                    if (AutoManager.Auto != null && AutoManager.Auto.IsAlarmError)
                    {
                        vAutoError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        vAutoError.Visibility = Visibility.Collapsed;
                    }

                    // While a job runs, the action panel replaces vAuto; the else branch below
                    // swaps them back.
                    vAutoAction.Visibility = Visibility.Visible;
                    vAuto.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // With no job running, every auto indicator is reset. Clearing vData.Child
                    // detaches whichever info page was attached.
                    vAutoName.Text = "功能：无";
                    vAutoStep.Text = "步骤：无";
                    vAutoStatus.Text = "状态：停止";
                    vAutoAction.Visibility = Visibility.Collapsed;
                    vAuto.Visibility = Visibility.Visible;
                    vAutoSkip.Visibility = Visibility.Collapsed;
                    vAutoError.Visibility = Visibility.Collapsed;
                    vData.Child = null;
                    vAutoEmpty.Visibility = Visibility.Visible;
                    vAutoStart.Visibility = Visibility.Collapsed;
                }

                // 定时
                var timing = TimingManager.GetNext();
                // StartTime is split by 60 into two zero-padded fields, so 485 shows as 08:05.
                if (timing != null)
                {
                    vTimingTime.Text = string.Format("时间：{0:D2}:{1:D2}", timing.StartTime / 60, timing.StartTime % 60);
                    vTimingName.Text = string.Format("功能：{0}", ViewHelper.GetTimingAuto(timing.AutoType));
                }
                else
                {
                    vTimingTime.Text = "定时：无";
                    vTimingName.Text = "功能：无";
                }
                // Unlike vAutoSuspend, this toggle is checked when timing is not suspended.
                vTimingSuspend.IsChecked = !TimingManager.IsSuspend;

                // 发酵罐1
                if (vFermentCount.Children[0].Visibility == Visibility.Visible)
                {
                    // Only tanks whose grid child was made visible in UserControl_Loaded are
                    // refreshed. Child i pairs with FermentAutoList[i] and the controls with
                    // suffix i, and the next three blocks repeat this for children 1 to 3.
                    var fermentSet = TaskManager.FermentAutoList[0];
                    if (fermentSet.IsAuto)
                    {
                        vFermentAuto0.IsChecked = true;
                        // IsGap picks the button caption between the in-gap text and the running
                        // text.
                        if (fermentSet.IsGap)
                        {
                            vFermentAuto0.Content = "间隔中";
                        }
                        else
                        {
                            vFermentAuto0.Content = "运行中";
                        }
                        vFermentAutoRun0.Visibility = Visibility.Visible;
                        vFermentAutoMinute0.Text = string.Format("运行{0}分钟", fermentSet.Minute);
                        // A gap of zero or less hides the gap line, so a job without pauses shows
                        // only its run minutes.
                        if (fermentSet.Gap > 0)
                        {
                            vFermentAutoGap0.Text = string.Format("间隔{0}分钟", fermentSet.Gap);
                            vFermentAutoGap0.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            vFermentAutoGap0.Visibility = Visibility.Collapsed;
                        }
                        // Shows DateTime.Now minus NextTime. The hh specifier holds only the hours
                        // part, without days, so a difference of 25 h 30 min shows as 01:30:00.
                        vFermentAutoTime0.Text = (DateTime.Now - fermentSet.NextTime).ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        // With auto off, the button goes back to its plain caption and the whole
                        // run detail panel is hidden.
                        vFermentAuto0.IsChecked = false;
                        vFermentAuto0.Content = "自动";
                        vFermentAutoRun0.Visibility = Visibility.Collapsed;
                    }
                }

                // 发酵罐2
                if (vFermentCount.Children[1].Visibility == Visibility.Visible)
                {
                    // Tank 2 repeats the tank 1 logic with index 1 and the controls with suffix 1.
                    var fermentSet = TaskManager.FermentAutoList[1];
                    if (fermentSet.IsAuto)
                    {
                        vFermentAuto1.IsChecked = true;
                        if (fermentSet.IsGap)
                        {
                            vFermentAuto1.Content = "间隔中";
                        }
                        else
                        {
                            vFermentAuto1.Content = "运行中";
                        }
                        vFermentAutoRun1.Visibility = Visibility.Visible;
                        vFermentAutoMinute1.Text = string.Format("运行{0}分钟", fermentSet.Minute);
                        if (fermentSet.Gap > 0)
                        {
                            vFermentAutoGap1.Text = string.Format("间隔{0}分钟", fermentSet.Gap);
                            vFermentAutoGap1.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            vFermentAutoGap1.Visibility = Visibility.Collapsed;
                        }
                        vFermentAutoTime1.Text = (DateTime.Now - fermentSet.NextTime).ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        vFermentAuto1.IsChecked = false;
                        vFermentAuto1.Content = "自动";
                        vFermentAutoRun1.Visibility = Visibility.Collapsed;
                    }
                }

                // 发酵罐3
                if (vFermentCount.Children[2].Visibility == Visibility.Visible)
                {
                    // Tank 3 repeats the same logic with index 2 and suffix 2.
                    var fermentSet = TaskManager.FermentAutoList[2];
                    if (fermentSet.IsAuto)
                    {
                        vFermentAuto2.IsChecked = true;
                        if (fermentSet.IsGap)
                        {
                            vFermentAuto2.Content = "间隔中";
                        }
                        else
                        {
                            vFermentAuto2.Content = "运行中";
                        }
                        vFermentAutoRun2.Visibility = Visibility.Visible;
                        vFermentAutoMinute2.Text = string.Format("运行{0}分钟", fermentSet.Minute);
                        if (fermentSet.Gap > 0)
                        {
                            vFermentAutoGap2.Text = string.Format("间隔{0}分钟", fermentSet.Gap);
                            vFermentAutoGap2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            vFermentAutoGap2.Visibility = Visibility.Collapsed;
                        }
                        vFermentAutoTime2.Text = (DateTime.Now - fermentSet.NextTime).ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        vFermentAuto2.IsChecked = false;
                        vFermentAuto2.Content = "自动";
                        vFermentAutoRun2.Visibility = Visibility.Collapsed;
                    }
                }

                // 发酵罐4
                if (vFermentCount.Children[3].Visibility == Visibility.Visible)
                {
                    // Tank 4 uses index 3, the last entry this page reads from FermentAutoList.
                    var fermentSet = TaskManager.FermentAutoList[3];
                    if (fermentSet.IsAuto)
                    {
                        vFermentAuto3.IsChecked = true;
                        if (fermentSet.IsGap)
                        {
                            vFermentAuto3.Content = "间隔中";
                        }
                        else
                        {
                            vFermentAuto3.Content = "运行中";
                        }
                        vFermentAutoRun3.Visibility = Visibility.Visible;
                        vFermentAutoMinute3.Text = string.Format("运行{0}分钟", fermentSet.Minute);
                        if (fermentSet.Gap > 0)
                        {
                            vFermentAutoGap3.Text = string.Format("间隔{0}分钟", fermentSet.Gap);
                            vFermentAutoGap3.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            vFermentAutoGap3.Visibility = Visibility.Collapsed;
                        }
                        vFermentAutoTime3.Text = (DateTime.Now - fermentSet.NextTime).ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        vFermentAuto3.IsChecked = false;
                        vFermentAuto3.Content = "自动";
                        vFermentAutoRun3.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // mTimer is null if Loaded never ran. Stopping it ends the refreshes while the page is
            // not shown.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        /// <summary>
        /// 加水
        /// </summary>
        private void vWater_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error;
                // Toggle: if this group is the one running, stop it; otherwise, including while
                // another group runs, ask ManualManager to start WATER.
                if (ManualManager.IsRunning && ManualManager.Group == "WATER")
                {
                    error = ManualManager.Stop();
                    // The action is logged before the result is checked, so a failed attempt is
                    // still recorded.
                    LogData.Add("手动停止加水");
                }
                else
                {
                    error = ManualManager.Start("WATER");
                    LogData.Add("手动开始加水");
                }
                // A null or empty string means success; any other text is the failure reason,
                // logged again and shown as a toast.
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 回流
        /// </summary>
        private void vReflux_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error;
                // Same toggle pattern as vWater_Click; the button is vReflux but the group key is
                // BACKFLOW.
                if (ManualManager.IsRunning && ManualManager.Group == "BACKFLOW")
                {
                    error = ManualManager.Stop();
                    LogData.Add("手动停止回流");
                }
                else
                {
                    error = ManualManager.Start("BACKFLOW");
                    LogData.Add("手动开始回流");
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 输送
        /// </summary>
        private void vTransport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error;
                // Same toggle pattern with group TRANSPORT.
                if (ManualManager.IsRunning && ManualManager.Group == "TRANSPORT")
                {
                    error = ManualManager.Stop();
                    LogData.Add("手动停止输送");
                }
                else
                {
                    error = ManualManager.Start("TRANSPORT");
                    LogData.Add("手动开始输送");
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 加发酵
        /// </summary>
        private void vFerment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error;
                // Same toggle pattern with group FERMENT, the group that adds fermentation water.
                if (ManualManager.IsRunning && ManualManager.Group == "FERMENT")
                {
                    error = ManualManager.Stop();
                    LogData.Add("手动停止加发酵水");
                }
                else
                {
                    error = ManualManager.Start("FERMENT");
                    LogData.Add("手动开始加发酵水");
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 加料回流
        /// </summary>
        private void vChargeBackflow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error;
                // Same toggle pattern with group CHARGE_BACKFLOW.
                if (ManualManager.IsRunning && ManualManager.Group == "CHARGE_BACKFLOW")
                {
                    error = ManualManager.Stop();
                    LogData.Add("手动停止加料回流");
                }
                else
                {
                    error = ManualManager.Start("CHARGE_BACKFLOW");
                    LogData.Add("手动开始加料回流");
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 搅拌
        /// </summary>
        private void vStir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stir start and stop return no error string, so only the log records the change,
                // and any exception is swallowed by the catch.
                if (ManualManager.IsStir)
                {
                    ManualManager.StopStir();
                    LogData.Add("手动停止搅拌");
                }
                else
                {
                    ManualManager.StartStir();
                    LogData.Add("手动开始搅拌");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发酵搅拌
        /// </summary>
        private void vFermentStir0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Suffixes 0–3 on these stir handlers map to tanks numbered 1–4 in the log text.
                if (ManualManager.IsFermentStir0)
                {
                    ManualManager.StopFermentStir0();
                    LogData.Add("手动停止1号发酵罐");
                }
                else
                {
                    ManualManager.StartFermentStir0();
                    LogData.Add("手动开始1号发酵罐");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发酵搅拌
        /// </summary>
        private void vFermentStir1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same stir toggle for suffix 1, logged as tank 2.
                if (ManualManager.IsFermentStir1)
                {
                    ManualManager.StopFermentStir1();
                    LogData.Add("手动停止2号发酵罐");
                }
                else
                {
                    ManualManager.StartFermentStir1();
                    LogData.Add("手动开始2号发酵罐");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 发酵搅拌
        /// </summary>
        private void vFermentStir2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same stir toggle for suffix 2, logged as tank 3.
                if (ManualManager.IsFermentStir2)
                {
                    ManualManager.StopFermentStir2();
                    LogData.Add("手动停止3号发酵罐");
                }
                else
                {
                    ManualManager.StartFermentStir2();
                    LogData.Add("手动开始3号发酵罐");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发酵搅拌
        /// </summary>
        private void vFermentStir3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same stir toggle for suffix 3, logged as tank 4.
                if (ManualManager.IsFermentStir3)
                {
                    ManualManager.StopFermentStir3();
                    LogData.Add("手动停止4号发酵罐");
                }
                else
                {
                    ManualManager.StartFermentStir3();
                    LogData.Add("手动开始4号发酵罐");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 制料
        /// </summary>
        private void vMakeFeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // mMode was read from AUTO_MODE once in UserControl_Loaded, so a changed mode
                // takes effect only after the page loads again. AUTO_MODE_TWO picks MakeFeed2; any
                // other value picks MakeFeed.
                if (mMode == ConfigData.AUTO_MODE_TWO)
                {
                    Widget.MakeFeed2 win = new Widget.MakeFeed2();
                    // ShowDialog blocks this handler until the dialog closes, while the dispatcher
                    // keeps pumping, so the timer keeps refreshing the page underneath.
                    win.ShowDialog();
                }
                else
                {
                    Widget.MakeFeed win = new Widget.MakeFeed();
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        private void vAutoSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error = string.Empty;
                // Recover or Suspend is chosen from the current state. As in the manual handlers,
                // the log line comes before the error check.
                if (AutoManager.IsSuspend)
                {
                    error = AutoManager.Recover();
                    LogData.Add("自动恢复");
                }
                else
                {
                    error = AutoManager.Suspend();
                    LogData.Add("自动暂停");
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogData.Add(error);
                    TtUI.Toast.Show(error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void vAutoStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only OK in the confirmation ends the job; any other answer does nothing.
                if (TtUI.Choose.Show("确定停止吗？") == MessageBoxResult.OK)
                {
                    var error = AutoManager.End();
                    LogData.Add("自动停止");
                    if (!string.IsNullOrEmpty(error))
                    {
                        LogData.Add(error);
                        TtUI.Toast.Show(error);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        private void vTimingSuspend_Click(object sender, RoutedEventArgs e)
        {
            // Timing Recover and Suspend return nothing here, so only the log records the change.
            if(TimingManager.IsSuspend)
            {
                TimingManager.Recover();
                LogData.Add("定时恢复");
            }
            else
            {
                TimingManager.Suspend();
                LogData.Add("定时暂停");
            }
        }

        /// <summary>
        /// 跳过
        /// </summary>
        private void vAutoSkip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skip is called only when a job object exists.
                if (AutoManager.Auto != null)
                {
                    AutoManager.Auto.Skip();
                    // vAutoStep.Text still shows the step from the last tick, because the timer
                    // cannot fire during this handler on the same thread, so the log names the
                    // step that was skipped.
                    LogData.Add(string.Format("自动跳过{0}", vAutoStep.Text));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发酵罐
        /// </summary>
        private void vFermentAuto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One handler serves all four tank buttons. Each button's Tag must hold its index
                // 0–3 as text, which also indexes FermentAutoList.
                int index = int.Parse((sender as Control).Tag.ToString());
                if (TaskManager.FermentAutoList[index].IsAuto)
                {
                    TaskManager.StopFermentAuto(index);
                    // The log shows the index plus one, so Tag 0 is logged as tank 1.
                    LogData.Add(string.Format("停止发酵罐{0}自动搅拌", index + 1));
                }
                else
                {
                    // With auto off, starting is left to the FermentAuto dialog, which gets the
                    // tank index through SetIndex before it is shown.
                    Widget.FermentAuto win = new Widget.FermentAuto();
                    win.SetIndex(index);
                    win.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 制发酵水
        /// </summary>
        private void vMakeFerment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the fermentation liquid dialog modally; any job it starts appears on later
                // ticks.
                Widget.MakeFerment win = new Widget.MakeFerment();
                win.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 定时
        /// </summary>
        private void vTiming_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the timing dialog modally; the next timed job shows on later ticks through
                // TimingManager.GetNext.
                Widget.TimingWin win = new Widget.TimingWin();
                win.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 手动
        /// </summary>
        private void vSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the single control dialog modally; valve and manual states it changes
                // appear on later ticks.
                Widget.SingleCtrl win = new Widget.SingleCtrl();
                win.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
    }
}
