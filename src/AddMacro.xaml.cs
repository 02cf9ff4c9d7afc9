using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace KeyMacro
{
    /// <summary>Логика взаимодействия для AddMacro.xaml</summary>
    public partial class AddMacro : Window
    {
        #region Поля и конструктор

        //true - добавление макроса, false - изменение макроса
        private bool addMacro = false;

        //Анимация надписи записи
        private Storyboard sbAnimateTxtRecord;

        /// <summary>
        /// With add false, the fields are filled from MainWindow.selectItemMacro; if it or its key
        /// list is null, the form opens empty; with no selected macro, saving adds a new one.
        /// </summary>
        public AddMacro(bool add)
        {
            InitializeComponent();

            addMacro = add;

            if (add)
            {
                this.Title = "Создание макроса";
                btnAdd.Content = "Создать";
            }
            else
            {
                this.Title = "Редактирование макроса";
                btnAdd.Content = "Сохранить";
                
                if(MainWindow.selectItemMacro!=null&& MainWindow.selectItemMacro.MacroKeys!=null)
                {
                    //Заполнить данные существующего макроса
                    this.tbName.Text = MainWindow.selectItemMacro.Name;
                    // Interval and Repeat go back into the same controls that btnAdd_Click reads,
                    // so an edit that changes nothing saves the same values.
                    this.tbInterval.Text = MainWindow.selectItemMacro.Interval.ToString();
                    this.cbRepeat.IsChecked = MainWindow.selectItemMacro.Repeat;

                    //Создаём лист с клавишами
                    keyList = new ObservableCollection<KeysList>();

                    //Заполняем лист клавишами
                    foreach (Keys item in MainWindow.selectItemMacro.MacroKeys)
                    {
                        // The list shows readable names but keeps the Keys value, and only that
                        // value is saved.
                        KeysList m = new KeysList() { Name = ConvertNameKey(item.ToString()), Key = item };
                        keyList.Add(m);
                    }
                }
            }

            // The ListView is bound to this one collection object, so keyList is cleared and
            // refilled, never replaced.
            this.lvMacro.DataContext = keyList;

            // The label fades from 1 to 0 over one second, then back, forever, until recording
            // stops.
            sbAnimateTxtRecord = new Storyboard() { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };

            DoubleAnimation dAnim = new DoubleAnimation() { From = 1, To = 0, Duration = TimeSpan.FromSeconds(1) };
            Storyboard.SetTarget(dAnim, this.txtRecord);
            Storyboard.SetTargetProperty(dAnim, new PropertyPath(OpacityProperty));

            sbAnimateTxtRecord.Children.Add(dAnim);

        }

        #endregion

        #region Список клавиш

        /// <summary>
        /// One row of the recorded sequence: the name shown in the list and the key stored in the
        /// macro.
        /// </summary>
        public class KeysList
        {
            public string Name { set; get; }
            public Keys Key { get; set; }
        }

        ObservableCollection<KeysList> keyList = new ObservableCollection<KeysList>();

        #endregion

        #region Основные кнопки

        /// <summary>
        /// While true, key presses and mouse clicks are captured into keyList instead of reaching
        /// the controls.
        /// </summary>
        private bool EnableRecord = false;

        /// <summary>Включить/выключить запись</summary>
        private void btnRecording_Click(object sender, RoutedEventArgs e)
        {
            EnableRecord = !EnableRecord;
            RecordOnOf(EnableRecord);
        }

        /// <summary>
        /// Starting a recording clears keyList, so each recording replaces the whole sequence.
        /// </summary>
        private void RecordOnOf(bool on)
        {
            if (on)
            {
                //Очищаем список клавиш
                keyList.Clear();
                //Меняем текст и иконку записи
                this.txtBtnRecord.Text = "Остановить запись";
                // The list is locked while recording, so clicks on it are recorded instead of
                // selecting items.
                this.iconRecord.Text = "\uF28D";
                //Блокируем список клавиш
                this.lvMacro.IsHitTestVisible = false;
                //Включить надпись
                this.txtRecord.Visibility = Visibility.Visible;
                //Анимируем надпись
                this.sbAnimateTxtRecord.Begin(this.txtRecord,true);
            }
            else
            {
                //Меняем текст и иконку записи
                this.txtBtnRecord.Text = "Записать макрос";
                this.iconRecord.Text = "\uF192";
                //Разблокируем список клавиш
                this.lvMacro.IsHitTestVisible = true;
                //Выключить надпись
                this.txtRecord.Visibility = Visibility.Collapsed;
                //Анимируем надпись
                this.sbAnimateTxtRecord.Stop(this.txtRecord);
            }
        }

        #endregion

        #region Перехват клавиатуры

        /// <summary>
        /// The last recorded key: set on its first KeyDown and cleared on its own KeyUp, so a held
        /// key is recorded once, not once per auto-repeat, and a key pressed while it is held is
        /// still recorded.
        /// </summary>
        System.Windows.Input.Key stopKey = System.Windows.Input.Key.None;
        /// <summary>Запись нажатий на клавиатуру</summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled is set so recorded keys do not type into the text boxes or press buttons.
            if (EnableRecord)
            {
                //Подавляем событие
                e.Handled = true;
                //Если нажали Escape отключаем запись
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // Escape stops recording and is never stored in the macro.
                    EnableRecord = false;
                    RecordOnOf(EnableRecord);
                }
                else if(e.Key == System.Windows.Input.Key.LWin)
                {
                    //Глюк UACa - отключаем клавишу
                }
                else if (e.Key == System.Windows.Input.Key.Apps)
                {
                    //Глюк UACa - отключаем клавишу
                }
                else
                {
                    //stopKey - антипотор (программно укорачивает нажатия клавиш)
                    if (stopKey != e.Key)
                    {
                        //Получаем Keys нажатой клавиши
                        Keys key = (Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);

                        // Alt comes in as Key.System in WPF, so the virtual key from it is
                        // replaced by Keys.Alt.
                        if (e.Key == System.Windows.Input.Key.System)
                            key = Keys.Alt;

                        //Создаём пункт листа
                        KeysList k = new KeysList() { Name = ConvertNameKey(e.Key.ToString()), Key = key };
                        //Записывает название и составляющую клавиши в лист
                        keyList.Add(k);
                        stopKey = e.Key;
                    }
                }
            }
            else
            {
                // Outside recording, Delete removes the selected step from the sequence.
                if(e.Key== System.Windows.Input.Key.Delete)
                {
                    if (this.lvMacro.SelectedItem != null)
                    {
                        KeysList l = this.lvMacro.SelectedItem as KeysList;
                        keyList.Remove(l);
                    }
                }
            }
        }

        /// <summary>Разрешает на форме записывать клавишу</summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == stopKey)
                stopKey = System.Windows.Input.Key.None;
        }

        /// <summary>Мышь записывается только при включённой записи как кнопка на клавиатуре</summary>
        private void Window_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only buttons are recorded, on release; mouse movement and the release position are
            // not stored.
            if (EnableRecord)
            {
                switch (e.ChangedButton)
                {
                    case System.Windows.Input.MouseButton.Left:
                        KeysList left = new KeysList() { Name = "ЛКМ", Key = Keys.LButton };
                        keyList.Add(left);
                        break;
                    case System.Windows.Input.MouseButton.Middle:
                        KeysList mid = new KeysList() { Name = "СКМ", Key = Keys.MButton };
                        keyList.Add(mid);
                        break;
                    case System.Windows.Input.MouseButton.Right:
                        KeysList right = new KeysList() { Name = "ПКМ", Key = Keys.RButton };
                        keyList.Add(right);
                        break;
                }
            }
        }

        #endregion

        #region Форматирование клавиш

        /// <summary>Форматирует названия клавиш</summary>
        private string ConvertNameKey(string name)
        {
            // Names with no case here are returned unchanged, for example "F5". Several cases list
            // both the WPF and the Forms spelling of the same key, because names come from both
            // enums.
            switch (name)
            {
                case "LButton":
                    name = "ЛКМ";
                    break;
                case "RButton":
                    name = "ПКМ";
                    break;
                case "MButton":
                    name = "СКМ";
                    break;
                case "Oem3":
                case "Oemtilde":
                    name = "`";
                    break;
                case "Tab":
                    break;
                case "Capital":
                    name = "Caps Lock";
                    break;
                case "Space":
                    break;
                case "System":
                    name = "Alt";
                    break;
                case "OemMinus":
                    name = "-";
                    break;
                case "OemPlus":
                case "Oemplus":
                    name = "=";
                    break;
                case "Oem5":
                    name = @"\|";
                    break;
                case "Return":
                    name = "Enter";
                    break;
                case "Insert":
                    name = "Ins";
                    break;
                case "Delete":
                    name = "Del";
                    break;
                case "Home":
                    break;
                case "PageUp":
                    name = "PgUp";
                    break;
                case "Next":
                    name = "PgDn";
                    break;
                case "End":
                    break;
                case "OemOpenBrackets":
                    name = "[{";
                    break;
                case "Oem6":
                    name = "]}";
                    break;
                case "Back":
                    break;
                case "Oem1":
                    name = ":;";
                    break;
                case "OemQuotes":
                case "Oem7":
                    name = "\"'";
                    break;
                case "OemComma":
                case "Oemcomma":
                    name = "<,";
                    break;
                case "OemPeriod":
                    name = ">.";
                    break;
                case "OemQuestion":
                    name = "?/";
                    break;
                case "LShiftKey":
                    name = "LeftShift";
                    break;
                case "RShiftKey":
                    name = "RightShift";
                    break;
                case "LControlKey":
                    name = "LeftCtrl";
                    break;
                case "RControlKey":
                    name = "RightCtrl";
                    break;
                case "Left":
                    break;
                case "Up":
                    break;
                case "Right":
                    break;
                case "Down":
                    break;
                case "D1":
                    name = "1";
                    break;
                case "D2":
                    name = "2";
                    break;
                case "D3":
                    name = "3";
                    break;
                case "D4":
                    name = "4";
                    break;
                case "D5":
                    name = "5";
                    break;
                case "D6":
                    name = "6";
                    break;
                case "D7":
                    name = "7";
                    break;
                case "D8":
                    name = "8";
                    break;
                case "D9":
                    name = "9";
                    break;
                case "D0":
                    name = "0";
                    break;
                case "Divide":
                    name = "Num /";
                    break;
                case "Multiply":
                    name = "Num *";
                    break;
                case "Decimal":
                    name = "Num .";
                    break;
                case "Subtract":
                    name = "Num -";
                    break;
                case "Add":
                    name = "Num +";
                    break;
                // "Enter" only arrives from the WPF Key name; the Forms name of the main Enter key
                // is "Return", which is handled above.
                case "Enter":
                    name = "Num Enter";
                    break;
                case "NumPad1":
                    name = "Num 1";
                    break;
                case "NumPad2":
                    name = "Num 2";
                    break;
                case "NumPad3":
                    name = "Num 3";
                    break;
                case "NumPad4":
                    name = "Num 4";
                    break;
                case "NumPad5":
                    name = "Num 5";
                    break;
                case "NumPad6":
                    name = "Num 6";
                    break;
                case "NumPad7":
                    name = "Num 7";
                    break;
                case "NumPad8":
                    name = "Num 8";
                    break;
                case "NumPad9":
                    name = "Num 9";
                    break;
                case "NumPad0":
                    name = "Num 0";
                    break;
            }

            return name;
        }

        #endregion

        #region Контроль создания макроса

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tbInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also removes pasted text. The dot is kept here, but such text then fails
            // int.TryParse and falls back to 25.
            this.tbInterval.Text = Regex.Replace(this.tbInterval.Text, "[^0-9.]", "");
        }

        private void tbInterval_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects any typed character that is not a digit; the dot cannot be typed, only
            // pasted.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>Добавляет макрос в макросы и сохраняет в файл</summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // An empty or blank name closes the window without saving anything.
            if (this.tbName.Text.Trim().Length == 0)
            {
                Close();
                return;
            }

            // 25 ms is the default delay, used when the field is empty or not a whole number, for
            // example "" or "2.5".
            int interval = 25;
            if (!int.TryParse(tbInterval.Text, out interval))
                interval = 25;

            // Only the Keys values are copied into a new collection; display names are rebuilt
            // from them when editing.
            ObservableCollection<Keys> keysList = new ObservableCollection<Keys>();

            foreach (KeysList item in keyList)
            {
                keysList.Add(item.Key);
            }
            
            if (addMacro || MainWindow.selectItemMacro == null)
            {
                //Добавляем макрос в лист
                MainWindow.Macro m = new MainWindow.Macro
                {
                    guid = Guid.NewGuid(),
                    Name = this.tbName.Text,
                    Interval = interval,
                    Repeat = this.cbRepeat.IsChecked.Value,
                    MacroKeys = keysList
                };

                MainWindow.macros.Add(m);
            }
            else
            {
                // Edit mode changes the selected macro in place, so its guid stays the same.
                MainWindow.selectItemMacro.Name = this.tbName.Text;
                MainWindow.selectItemMacro.Interval = interval;
                MainWindow.selectItemMacro.Repeat = this.cbRepeat.IsChecked.Value;
                MainWindow.selectItemMacro.MacroKeys = keysList;
            }

            //Сохраняем макросы в файл
            MainWindow.SaveMacro();

            this.Close();
        }

        #endregion
    }
}
