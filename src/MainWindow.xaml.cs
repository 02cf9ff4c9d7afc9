/*
 * Runs the main window of the macro program. At startup it loads macros and profiles from JSON
 * files next to the executable into static observable collections, which are bound to two list
 * views. The Add and Edit buttons open the AddMacro and AddProfile dialogs. Before an edit dialog
 * opens, the chosen item is stored in a static selected-item field. Save writes a whole list back
 * to disk, and AddLog feeds an in-memory log that the settings tab displays. Low-level mouse and
 * keyboard hooks are installed for the whole session and pass every event on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Newtonsoft.Json;
using Forms = System.Windows.Forms;

namespace KeyMacro
{
    /// <summary>Логика взаимодействия для MainWindow.xaml</summary>
    public partial class MainWindow : Window
    {
        #region Поля и конструктор

        /// <summary>
        /// The order matters: InitializeComponent must run first because lvMacros and lvProfiles
        /// exist only after it. The collections are filled before they become DataContexts, and the
        /// hooks are installed last.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //Загружаем макросы и профили из файлов рядом с программой
            Load(macros, macroFile, "макросов");
            Load(profiles, profileFile, "профилей");

            this.lvMacros.DataContext = macros;
            this.lvProfiles.DataContext = profiles;

            //Устанавливаем глобальные хуки мыши и клавиатуры
            MouseHook = new Hook(WH_MOUSE_LL);
            KeyboardHook = new Hook(WH_KEYBOARD_LL);
        }

        /// <summary>Вкладка главного окна: 0 - Макросы, 1 - Профили, 2 - Настройки</summary>
        public static int tabIndex
        {
            // Reaches the window through Application.Current.MainWindow, so other windows can read
            // or switch the tab without holding a reference.
            get { return ((MainWindow)Application.Current.MainWindow).tcMain.SelectedIndex; }
            set { ((MainWindow)Application.Current.MainWindow).tcMain.SelectedIndex = value; }
        }

        /// <summary>Крестик прячет окно в трей: обработчики трея снова показывают это же окно</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive, so the same window can be shown
            // again after Hide.
            e.Cancel = true;
            this.Hide();
        }

        #endregion

        #region Макросы

        /// <summary>
        /// Json.NET serializes the public properties under their own names, so renaming a property
        /// stops existing Macros.json entries from filling it. The Keys values are written as
        /// numbers.
        /// </summary>
        public class Macro
        {
            public Guid guid { get; set; }
            public string Name { get; set; }
            public int Interval { get; set; }
            public bool Repeat { get; set; }
            public ObservableCollection<Forms.Keys> MacroKeys { get; set; }
        }

        /// <summary>
        /// Static, so the dialogs, SaveMacro and lvMacros all work on one shared list.
        /// </summary>
        public static ObservableCollection<Macro> macros = new ObservableCollection<Macro>();

        //Макрос, который изменяет AddMacro(false)
        public static Macro selectItemMacro = null;

        private const string macroFile = "Macros.json";

        /// <summary>Сохраняет макросы в файл</summary>
        public static void SaveMacro()
        {
            Save(macros, macroFile, "макросов");
        }

        private void btnAddMacro_Click(object sender, RoutedEventArgs e)
        {
            new AddMacro(true).ShowDialog();
        }

        private void btnEditMacro_Click(object sender, RoutedEventArgs e)
        {
            //Без выбранного макроса изменять нечего
            if (this.lvMacros.SelectedItem == null)
                return;

            // The dialog receives no argument, so the chosen macro is handed over through this
            // static field. Macro has no change notification, so the list needs Refresh after the
            // dialog closes.
            selectItemMacro = this.lvMacros.SelectedItem as Macro;
            new AddMacro(false).ShowDialog();
            //Обновляем название в списке
            this.lvMacros.Items.Refresh();
        }

        #endregion

        #region Профили

        public class Profile
        {
            public Guid guid { get; set; }
            public bool Active { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
        }

        public static ObservableCollection<Profile> profiles = new ObservableCollection<Profile>();

        //Профиль, который изменяет AddProfile(false)
        public static Profile selectItemProfile = null;

        private const string profileFile = "Profiles.json";

        /// <summary>Сохраняет профили в файл</summary>
        public static void SaveProfile()
        {
            Save(profiles, profileFile, "профилей");
        }

        private void btnAddProfile_Click(object sender, RoutedEventArgs e)
        {
            // The count detects whether the dialog added a profile. For example, 3 before and 4
            // after means a profile was added, and whatever selectItemProfile then holds gets
            // selected.
            int count = profiles.Count;
            new AddProfile(true).ShowDialog();
            //Новый профиль становится выбранным
            if (profiles.Count > count)
                this.lvProfiles.SelectedItem = selectItemProfile;
        }

        private void btnEditProfile_Click(object sender, RoutedEventArgs e)
        {
            //Без выбранного профиля изменять нечего
            if (this.lvProfiles.SelectedItem == null)
                return;

            // Same handover as for macros: the static field carries the chosen profile into the
            // dialog.
            selectItemProfile = this.lvProfiles.SelectedItem as Profile;
            new AddProfile(false).ShowDialog();
            //Обновляем название в списке
            this.lvProfiles.Items.Refresh();
        }

        #endregion

        #region Файлы

        /// <summary>Записывает весь список в файл рядом с программой (JSON)</summary>
        private static void Save<T>(ObservableCollection<T> list, string file, string name)
        {
            // Rewrites the whole file from the full list on every call, so the file always mirrors
            // the list at that moment.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), JsonConvert.SerializeObject(list));
            AddLog("Сохранено " + name + ": " + list.Count);
        }

        /// <summary>Читает список из файла рядом с программой; без файла список остаётся пустым</summary>
        private static void Load<T>(ObservableCollection<T> list, string file, string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            if (File.Exists(path))
            {
                // Adds to whatever the list already holds and does not clear it first.
                foreach (T item in JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)))
                    list.Add(item);
            }
            AddLog("Загружено " + name + ": " + list.Count);
        }

        #endregion

        #region Лог

        //Текст лога программы
        public static string txtLog = "";

        /// <summary>Добавляет в лог запись: время и текст</summary>
        public static void AddLog(string text)
        {
            // Each entry is one line: the time as day.month.year and 24-hour time with seconds, a
            // space, then the text.
            txtLog += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + text + Environment.NewLine;
        }

        /// <summary>Вкладка Настройки показывает лог таким, какой он сейчас</summary>
        private void tbLog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The text is a snapshot. Entries logged while the tab is visible appear only after it
            // is hidden and shown again.
            if (this.tbLog.IsVisible)
                this.tbLog.Text = txtLog;
        }

        #endregion

        #region Глобальные хуки мыши и клавиатуры

        /// <summary>
        /// Standard Windows hook ids for low-level keyboard and mouse hooks.
        /// </summary>
        private const int WH_KEYBOARD_LL = 13;
        private const int WH_MOUSE_LL = 14;

        public static Hook MouseHook;
        public static Hook KeyboardHook;

        /// <summary>Низкоуровневый хук Windows, передаёт все события дальше</summary>
        public class Hook
        {
            private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

            [DllImport("user32.dll")]
            private static extern bool UnhookWindowsHookEx(IntPtr hhk);

            [DllImport("user32.dll")]
            private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

            [DllImport("kernel32.dll")]
            private static extern IntPtr GetModuleHandle(string lpModuleName);

            //Делегат хранится в поле, чтобы его не собрал сборщик мусора
            private readonly HookProc proc;
            private IntPtr hookId;

            public Hook(int idHook)
            {
                proc = HookCallback;
                // Thread id 0 with the module handle of this program installs a desktop-wide
                // low-level hook. Windows calls HookCallback on this same thread, which relies on
                // its message loop.
                hookId = SetWindowsHookEx(idHook, proc, GetModuleHandle(null), 0);
            }

            private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
            {
                // Forwarding to CallNextHookEx keeps every event reaching other hooks and
                // applications; the callback itself changes nothing.
                return CallNextHookEx(hookId, nCode, wParam, lParam);
            }

            /// <summary>Снимает хук</summary>
            public void Stop()
            {
                UnhookWindowsHookEx(hookId);
                // Zeroing the id means any later forwarding call no longer refers to the removed
                // hook.
                hookId = IntPtr.Zero;
            }
        }

        #endregion
    }
}
