using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using System.Threading.Tasks;

namespace KeyMacro
{
    /// <summary>Логика взаимодействия для App.xaml</summary>
    public partial class App : Application
    {
        //Имя программы - исключить запуск второй копии
        private static System.Threading.Mutex _syncObject;
        /// <summary>
        /// All copies of the program use this name for the mutex, so a second copy can find the
        /// first one.
        /// </summary>
        private const string _syncObjectName = "{83596B17-7BB5-4BC1-A312-2CB46AE4A5B3}";

        /// <summary>Положение панели задач</summary>
        private enum TaskBarLocation
        {
            TOP,BOTTOM,LEFT,RIGHT
        }

        /// <summary>
        /// Both this initializer and the constructor create an icon; the constructor disposes this
        /// one, so the instance made in the constructor is the one that is used.
        /// </summary>
        public static Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon();

        public static ContextMenu menu = null;

        public static Drawing.Icon iconBlue = new Drawing.Icon(Application.GetResourceStream(new System.Uri("icon.ico", System.UriKind.Relative)).Stream);
        public static Drawing.Icon iconGreen = new Drawing.Icon(Application.GetResourceStream(new System.Uri("icon_green.ico", System.UriKind.Relative)).Stream);

        public App()
        {
            _notifyIcon.Dispose();
            _notifyIcon = new Forms.NotifyIcon();
        }

        #region Запуск программы и обработка исключений

        protected override void OnStartup(StartupEventArgs e)
        {
            //Обработчик исключений
            System.AppDomain.CurrentDomain.UnhandledException += MyHandler;
            //Исключение второй копии программы
            CheckLaunchApp();

            _notifyIcon.Icon = iconBlue;
            _notifyIcon.Visible = true;
            _notifyIcon.Text = "KeyMacro";
            _notifyIcon.MouseClick += _notifyIcon_MouseClick;

            // An empty strip is set, so the WPF menu opened by the click handler is used instead
            // of a Forms menu.
            _notifyIcon.ContextMenuStrip = new Forms.ContextMenuStrip();

            //ContextMenu WPF
            menu = Current.Resources["NotifierContextMenu"] as ContextMenu;
            // The menu opens at the cursor; the click handler then moves it with offsets.
            menu.Placement = PlacementMode.MousePoint;

            base.OnStartup(e);
        }

        private static void MyHandler(object sender, System.UnhandledExceptionEventArgs args)
        {
            // Ждём, пока лог записан и файл закрыт, затем выходим с кодом ошибки
            CreateLogFileAsync((System.Exception)args.ExceptionObject).Wait();
            System.Environment.Exit(1);
        }

        private static async Task CreateLogFileAsync(System.Exception e)
        {
            // Получаем путь к файлу
            KeyMacro.MainWindow.AddLog("Ошибка:\n" + e.Message);
            string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log.log");
            using (System.IO.FileStream fstream = new System.IO.FileStream(path, System.IO.FileMode.Create))
            {
                // The file holds the whole log text, with this error appended as the last entry.
                byte[] array = System.Text.Encoding.Default.GetBytes(KeyMacro.MainWindow.txtLog);
                // асинхронная запись массива байт в файл
                await fstream.WriteAsync(array, 0, array.Length).ConfigureAwait(false);
            }
        }

        private void CheckLaunchApp()
        {
            bool firstApplicationInstance;
            // The mutex is kept in a static field so it is held for the life of the process.
            _syncObject = new System.Threading.Mutex(true, _syncObjectName, out firstApplicationInstance);
            //Если открыта ещё одна копия программы - закрываем программу
            if (!firstApplicationInstance)
            {
                System.Environment.Exit(0);
            }
        }


        #endregion


        #region Действия в трее

        /// <summary>Действия с иконкой в трее - левая, правая кнопка мыши</summary>
        private void _notifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                //Открываем список настроек
                KeyMacro.MainWindow.tabIndex = 0; //отображение первой вкладки
                this.MainWindow.Show();
                this.MainWindow.WindowState = WindowState.Normal;
                this.MainWindow.Activate();
            }

            if (e.Button == Forms.MouseButtons.Right)
            {
                //Определяем положение ContextMenu WPF
                menu.VerticalOffset = 0;
                menu.HorizontalOffset = 0;

                TaskBarLocation taskBarLocation = GetTaskBarLocation();
                switch (taskBarLocation)
                {
                    case TaskBarLocation.TOP:
                        menu.HorizontalOffset = -50;
                        break;
                    case TaskBarLocation.BOTTOM:
                        int curPosY = Forms.Cursor.Position.Y;
                        // Example: bounds height 1080 and working height 1040 give a 40 px
                        // taskbar. With the cursor at Y 1060, deltaPosY is 20, so VerticalOffset
                        // is -(40-20)+4 = -16.
                        int taskBarHeight = Forms.Screen.PrimaryScreen.Bounds.Height - Forms.Screen.PrimaryScreen.WorkingArea.Height;
                        int deltaPosY = Forms.Screen.PrimaryScreen.Bounds.Height - curPosY;

                        menu.VerticalOffset = -(taskBarHeight - deltaPosY) + 4;
                        menu.HorizontalOffset = -50;
                        break;
                    case TaskBarLocation.LEFT:
                        break;
                    case TaskBarLocation.RIGHT:
                        break;
                }
                
                //Открываем список возможных действий
                menu.IsOpen = true;
            }
        }

        /// <summary>Обработчик закрытия программы</summary>
        protected override void OnExit(ExitEventArgs e)
        {
            //остановка MouseHook и KeyboardHook
            KeyMacro.MainWindow.MouseHook.Stop();
            // The hooks are stopped before the tray icon is disposed and before the process ends.
            KeyMacro.MainWindow.KeyboardHook.Stop();
            _notifyIcon.Dispose();
            base.OnExit(e);
        }

        #endregion

        #region Свойства панели задач и иконки трея

        /// <summary>Возвращает положение панели задач</summary>
        private TaskBarLocation GetTaskBarLocation()
        {
            // The taskbar is assumed to be at the bottom unless the working area shows it
            // somewhere else.
            TaskBarLocation taskBarLocation = TaskBarLocation.BOTTOM;
            //Horizontal
            if (Forms.Screen.PrimaryScreen.WorkingArea.Width == Forms.Screen.PrimaryScreen.Bounds.Width)
            {
                if (Forms.Screen.PrimaryScreen.WorkingArea.Top > 0)
                {
                    taskBarLocation = TaskBarLocation.TOP;
                }
            }
            else //Vertical
            {
                // If the working area has a full width, the taskbar is horizontal; a left edge
                // above 0 means the taskbar is on the left.
                if (Forms.Screen.PrimaryScreen.WorkingArea.Left > 0)
                    taskBarLocation = TaskBarLocation.LEFT;
                else
                    taskBarLocation = TaskBarLocation.RIGHT;
            }
            return taskBarLocation;
        }

        #endregion
    }
}
