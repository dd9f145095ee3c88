/*
 * Keeps the logged-in user's tasks and their label groups, fetched page by page from the task
 * service, and drives the task window and reward claims. UpdateUserTasks rebuilds both collections
 * from QueryUserTaskConents and sets NewTask. The click, reward and timer paths call it off the UI
 * thread, then marshal window and index changes back through the application dispatcher.
 * TaskLabelIndex picks the label page shown in the task window and is reset or restored after each
 * refresh. GetGameTask combines the cached labels with a fresh query to pick a few unfinished
 * tasks for one game.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using norlelio.LocalModel;
using norlelio.UI.Command;
using norlelio.Windows;
using briredor.NetService;
using briredor.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace norlelio.ViewModel
{
    public class UserTaskVieModel : ViewModelBase
    {
        /// <summary>
        /// Replaced as a whole on each refresh rather than edited in place, so bindings see one
        /// property change per update.
        /// </summary>
        private ObservableCollection<TaskInfo> _TaskDataConent = new ObservableCollection<TaskInfo>();

        public ObservableCollection<TaskInfo> TaskDataConent
        {
            get { return _TaskDataConent; }

            set
            {
                Set<ObservableCollection<TaskInfo>>(() => TaskDataConent, ref _TaskDataConent, value);
            }
        }

        /// <summary>
        /// One entry per label that lists at least one task, each holding the TaskInfo objects
        /// whose IDs the label names.
        /// </summary>
        private ObservableCollection<UserTaskLabelInfoBinding> _TaskLabelDateConent = new ObservableCollection<UserTaskLabelInfoBinding>();

        public ObservableCollection<UserTaskLabelInfoBinding> TaskLabelDateConent
        {
            get { return _TaskLabelDateConent; }

            set
            {
                Set<ObservableCollection<UserTaskLabelInfoBinding>>(() => TaskLabelDateConent, ref _TaskLabelDateConent, value);
            }
        }

        private int _TaskLabelIndex = 0;

        public int TaskLabelIndex
        {
            get { return _TaskLabelIndex; }

            set
            {
                Set(() => TaskLabelIndex, ref _TaskLabelIndex, value);
            }
        }

        private bool _NewTask = false;

        public bool NewTask
        {
            get { return _NewTask; }

            set
            {
                Set(() => NewTask, ref _NewTask, value);
            }
        }

        /// <summary>
        /// When it fires with a 1000 ms interval, the elapsed handler switches it to 180 s and
        /// refreshes the tasks once.
        /// </summary>
        private Timer TaskTimer { get; set; }

        /// <summary>
        /// True from the moment a reward claim starts until its result has been handled on the UI
        /// thread.
        /// </summary>
        private bool _TaskQueryState = false;

        public bool TaskQueryState
        {
            get { return _TaskQueryState; }
            set
            {
                Set(() => TaskQueryState, ref _TaskQueryState, value);
            }
        }

        public RelayCommand UserTaskClickCommand { get; set; }

        public RelayCommand<object> UserTaskShowWinCommand { get; set; }

        public UserTaskVieModel()
        {
            this.TaskQueryState = false;
            this.NewTask = false;
            UserTaskClickCommand = new RelayCommand(this.UserTaskClick);
            UserTaskShowWinCommand = new RelayCommand<object>(this.UserTaskShowWin);
            // The reward command sits on a shared static holder, so buttons elsewhere reach this
            // instance; building another instance rebinds it.
            CustomCommands.UserTaskQueryCommand = new RelayCommand<object>(UserTaskRewardClick);
        }

        private void UserTaskRewardClick(object taskinfo)
        {
            try
            {
                if (taskinfo == null)
                    return;

                TaskQueryState = true;

                // Captured before the background work, so the same label page can be selected
                // again after the collections are replaced.
                var tempindex = TaskLabelIndex;

                var taskvalue = taskinfo as TaskInfo;

                Task.Factory.StartNew(() =>
                {
                    // Waits one second before claiming, then refreshes the task list so the
                    // claimed task's new state is loaded before the result is shown.
                    System.Threading.Thread.Sleep(1 * 1000);
                    var reward = new NetTaskReward(ViewModelLocator.UserLogInfo?.UserInfo.Token, taskvalue.ID);
                    reward.Fire();
                    UpdateUserTasks();
                    return reward;
                }).ContinueWith((ret) => {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            // Reading Result rethrows a failure from the background task; the
                            // catch below logs it, and TaskQueryState is still cleared.
                            if (ret.Result.HttpStatusCode == HttpStatusCode.OK)
                            {
                                ViewModelLocator.MessageWin.Message = ret.Result.Message ?? "";

                                WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, Windows.WindowsResources.UserTaskWin, true, ViewModelLocator.MessageWin);

                                NewTask = false;
                            }
                        }
                        catch (Exception exc)
                        {
                            ErrorHelper.ErrorPutting(exc, exc?.TargetSite?.Name, GlobalErrorType.Win, true);
                        }

                        this.TaskQueryState = false;

                        // Setting the index to a different value and back makes Set raise two
                        // change notifications, so a view bound to it reselects the page after the
                        // collections are replaced. With tempindex 2 and four labels it goes 3,
                        // then 2; with only two labels nothing is set.
                        if(TaskLabelDateConent?.Count > tempindex)
                        {
                            TaskLabelIndex = tempindex + 1;
                            TaskLabelIndex = tempindex;
                        }
                    }));
                });
            }
            catch
            {
            }
        }

        private void UserTaskClick()
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    // UpdateUserTasks swallows its own errors, so the window below opens even when
                    // the refresh fails, showing the previous data.
                    UpdateUserTasks();
                }).ContinueWith((rest) => {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        this.TaskLabelIndex = 0;
                        WindowManagementHelper.WinShow<UserTaskWin>(WindowsResources.UserTaskWin, WindowsResources.AccelerMain, true);
                    }));
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex?.TargetSite?.Name, GlobalErrorType.Win, true);
            }
        }

        private void TaskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer is started again on every tick, logged in or not, so it keeps running
                // until stopped elsewhere.
                if (ViewModelLocator.UserLogInfo.LoginState == LoginStatus.Login)
                {
                    if (TaskTimer.Interval == 1000)
                    {
                        TaskTimer.Interval = 180 * 1000;
                        this.UpdateUserTasks();
                    }
                }


                TaskTimer.Start();
            }
            catch (Exception exc)
            {
                ErrorHelper.ErrorPutting(exc, exc.TargetSite?.Name, GlobalErrorType.Win, true);
            }
        }

        public void UpdateUserTasks()
        {
            try
            {
                var taskresult = QueryUserTaskConents();
                // A label's Tasks holds task IDs, and each matching TaskInfo from this query is
                // attached to it; a task may appear under several labels.
                TaskDataConent = new ObservableCollection<TaskInfo>(taskresult.Tasks ?? new List<TaskInfo>());
                List<UserTaskLabelInfoBinding> tempLables = new List<UserTaskLabelInfoBinding>();
                taskresult.TaskLabels?.ForEach((x) => {
                    tempLables.Add(new UserTaskLabelInfoBinding()
                    {
                        TaskLabel = x,
                        Tasks = TaskDataConent.Where(t => x.Tasks.Contains(t.ID)).ToList()
                    });
                });
                TaskLabelDateConent = new ObservableCollection<UserTaskLabelInfoBinding>(tempLables);

                // A blank Finished value marks a task as not yet done, which raises the new-task
                // flag.
                NewTask = TaskDataConent.Any(x => string.IsNullOrWhiteSpace(x.Finished));
            }
            catch { }
        }

        public void UserTaskShowWin(object taskinfo)
        {
            try
            {
                var task = taskinfo as TaskInfo;
                // First throws when no label holds a task for this game, or when task is null; the
                // catch logs it and the window stays closed.
                var label = TaskLabelDateConent.Where(l => l.Tasks.Exists(x => x.Game_ID.Equals(task.Game_ID))).First();
                TaskLabelIndex = TaskLabelDateConent.IndexOf(label);

                WindowManagementHelper.WinShow<UserTaskWin>(WindowsResources.UserTaskWin, WindowsResources.AccelerMain, true);
            }
            catch (Exception exc)
            {
                ErrorHelper.ErrorPutting(exc, exc.TargetSite?.Name, GlobalErrorType.Win, true);
            }
        }

        public List<TaskInfo> GetGameTask(string gameid = "")
        {
            try
            {
                var infos = new List<TaskInfo>();
                if (TaskLabelDateConent != null && TaskLabelDateConent.Count > 0)
                {
                    // Label "2" contributes at most its first unfinished task, placed first in the
                    // result.
                    var newestlabel = TaskLabelDateConent?.ToList()?.Find(x => x.TaskLabel.Id == "2");
                    var newesttask = newestlabel?.Tasks?.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.Finished));
                    if (newesttask != null)
                    {
                        infos.Add(newesttask);
                    }
                }

                // A fresh query for this game with pages of 150 fills the list with unfinished
                // tasks until it holds 3. With one label task and five unfinished game tasks, two
                // of those are added. On any exception null is returned instead of a list.
                var result = QueryUserTaskConents(0, 150, gameid);
                if (result != null && result.Tasks.Count > 0)
                {
                    foreach (var item in result.Tasks.FindAll(x => string.IsNullOrWhiteSpace(x.Finished)))
                    {
                        if (infos.Count >= 3)
                        {
                            break;
                        }

                        infos.Add(item);
                    }
                }

                return infos;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.Win, true);
            }

            return null;
        }

        public UserTaskInfo QueryUserTaskConents(int pagindex = 0, int limit = 15, string gameid = "")
        {
            try
            {
                // When not logged in, no request is made and an empty UserTaskInfo is returned.
                if (ViewModelLocator.UserLogInfo?.LoginState != LoginStatus.Login)
                {
                    return new UserTaskInfo();
                }

                List<TaskInfo> taskContents = new List<TaskInfo>();

                bool hasnext = true;

                var page = pagindex;
                NetUserTaskQuery quest = null;
                // Pages are requested in sequence from pagindex until the service reports no next
                // page. Starting at 0 with Has_Next true on pages 0 and 1 only, pages 0, 1 and 2
                // are fetched and their tasks joined.
                while (hasnext)
                {
                    quest = new NetUserTaskQuery(ViewModelLocator.UserLogInfo?.UserInfo.Token, gameid, page, limit);
                    quest.Fire();

                    quest.TasksQuery?.TaskInfoList?.ForEach(x => { taskContents.Add(x); });

                    hasnext = quest.Has_Next;
                    page += 1;
                }

                // Labels come from the last page fetched only, keeping those that list at least
                // one task ID.
                return new UserTaskInfo { Tasks = taskContents, TaskLabels = quest?.TaskLabels?.FindAll(x=>x.Tasks != null && x.Tasks.Any()) };
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "GetUserTaskConents", GlobalErrorType.Win, true);
            }

            return new UserTaskInfo();
        }

    }
}
