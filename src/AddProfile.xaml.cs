using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace KeyMacro
{
    /// <summary>Логика взаимодействия для AddProfile.xaml</summary>
    public partial class AddProfile : Window
    {
        //true - добавление профиля, false - изменение профиля
        private bool addProfile = false;

        public AddProfile(bool add)
        {
            InitializeComponent();

            addProfile = add;

            if (add)
            {
                this.Title = "Создание профиля";
                btnAddSave.Content = "Создать";
            }
            else
            {
                this.tbName.Text = MainWindow.selectItemProfile.Name;
                this.tbPath.Text = MainWindow.selectItemProfile.Path;

                this.Title = "Редактирование профиля";
                btnAddSave.Content = "Сохранить";
            }
        }

        /// <summary>Диалог выбора exeшника</summary>
        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                // Отображение только для *.exe файлов
                Filter = "EXE файлы (*.exe)|*.exe"
            };

            // Отображение диалога
            bool? result = fileDialog.ShowDialog();

            if (result.Value)
            {
                this.tbPath.Text = fileDialog.FileName;
                this.tbName.Text = Path.GetFileNameWithoutExtension(this.tbPath.Text);
            }
        }

        private void btnAddSave_Click(object sender, RoutedEventArgs e)
        {
            //Проверка существования пути к файлу
            string p = this.tbPath.Text;

            // A path to a file that does not exist is saved as an empty string, not rejected.
            if (!File.Exists(p))
            {
                p = "";
            }

            if (addProfile)
            {
                //Проверка существования такого пути в листе
                var pi = MainWindow.profiles.Where(profile => profile.Path == p & profile.Path.Length > 0).FirstOrDefault();

                if (pi != null)
                {
                    MessageBox.Show("Профиль " + pi.Name + " уже содержит такой путь к файлу!", "Повтор", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else
                {
                    //Добавляем профиль в лист
                    if (this.tbName.Text.Trim().Length > 0)
                    {
                        MainWindow.Profile profile = new MainWindow.Profile
                        {
                            guid = Guid.NewGuid(),
                            Active = false,
                            Name = this.tbName.Text,
                            Path = p
                        };

                        MainWindow.profiles.Add(profile);

                        // The new profile becomes the selected one.
                        MainWindow.selectItemProfile = profile;

                        //Сохраняем профили в файл
                        MainWindow.SaveProfile();
                    }
                }
            }
            else
            {
                //Проверка существования такого пути в листе
                var pi = MainWindow.profiles.Where(profile => profile.Path == p & profile.Path.Length > 0).FirstOrDefault();

                // A match is allowed when it is the profile being edited, whose path has not
                // changed.
                if (pi != null & MainWindow.selectItemProfile.Path != p)
                {
                    MessageBox.Show("Профиль " + pi.Name + " уже содержит такой путь к файлу!", "Повтор", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else
                {
                    //Изменяем профиль
                    if (this.tbName.Text.Trim().Length > 0)
                    {
                        MainWindow.selectItemProfile.Name = this.tbName.Text;
                        MainWindow.selectItemProfile.Path = p;

                        //Сохраняем профили в файл
                        MainWindow.SaveProfile();
                    }
                }
            }

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }
}
