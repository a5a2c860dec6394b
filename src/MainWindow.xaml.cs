/*
 * A WPF window that connects to SQL Server, shows a student table and then runs typed SQL into a
 * grid. The four connection values live in the Input fields. Focus handlers on the text boxes
 * update them, the connect handler reads them, and they are written back to the exe's config only
 * after a successful connect. The connect click must succeed before Execute can run, because the
 * execute button and SQL box are enabled only in the connected state.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace 学生信息管理系统
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opened by the connect click, reused by Execute for every query, and closed on disconnect
        /// or failed connect.
        /// </summary>
        SqlConnection conn;

        /// <summary>
        /// Seeded from appSettings, which yields null for an absent key, hence the `?? ""` when the
        /// connection string is built.
        /// </summary>
        string Input1 = ConfigurationManager.AppSettings["Input1"];
        string Input2 = ConfigurationManager.AppSettings["Input2"];
        string Input3 = ConfigurationManager.AppSettings["Input3"];
        string Input4 = ConfigurationManager.AppSettings["Input4"];

        public MainWindow()
        {
            InitializeComponent();

            // An ordinary click opens the settings button's own context menu rather than needing a
            // right click.
            Setting_B.Click += (sender, e) => Setting_B.ContextMenu.IsOpen = true;

            // KeyUp on Return runs the query, so Enter in the SQL box acts like the execute
            // button.
            SQL_T.KeyUp += (sender, e) =>
            {
                if (e.Key == Key.Return)
                {
                    Execute();
                }
            };
            execute_B.Click += (sender, e) => Execute();

            // Unfocused boxes show a caption and focused boxes show the stored value, so the
            // field, not the box text, is the real value. The field is saved before the caption
            // overwrites the text; in the reverse order the caption would be stored.
            Input1_T.LostFocus += (sender, e) =>
            {
                Input1 = Input1_T.Text;
                Input1_T.Text = "数据源";
            };
            Input1_T.GotFocus += (sender, e) => Input1_T.Text = Input1;

            Input2_T.LostFocus += (sender, e) =>
            {
                Input2 = Input2_T.Text;
                Input2_T.Text = "默认数据库";
            };
            Input2_T.GotFocus += (sender, e) => Input2_T.Text = Input2;

            Input3_T.LostFocus += (sender, e) =>
            {
                Input3 = Input3_T.Text;
                Input3_T.Text = "登录名";
            };
            Input3_T.GotFocus += (sender, e) => Input3_T.Text = Input3;

            Input4_T.LostFocus += (sender, e) =>
            {
                Input4 = Input4_T.Text;
                Input4_T.Text = "密码";
            };
            Input4_T.GotFocus += (sender, e) => Input4_T.Text = Input4;

            About_B.Click += About_B_Click;
        }

        private void About_B_Click(object sender, RoutedEventArgs e)
        {

            MessageBox.Show
                (
                    "欢迎使用DBTest\n" +
                    "DBTest 是一款在Windows环境下小型开源的数据库连接与测试工具。" +
                    "用以解决开发者在进行各种数据库连接时，测试数据库连接状态。" +
                    "另外本软件还可以作为简单数据库可视化交互界面，用以直接测试与执行SQL语句。" +
                    "本软件源代码将会在我的Github上公开，另外我的个人博客也将不同步更新开发文档，欢迎大家关注。" +
                    "如下是我的联系方式：\n" +
                    "Developer :    TorneLin   \n" +
                    "Blog      :    blog.example    \n"+
                    "Github    :    git.example/developer   \n"+
                    "E-Mail    :    developer@mail.example   \n", "关于"
                );
        }

        private void connectDB_B_Click(object sender, RoutedEventArgs e)
        {
            // Connection state is read from the button caption: "连接数据库" means disconnected, and
            // any other caption takes the disconnect branch.
            if (connectDB_B.Content.ToString().Equals("连接数据库"))
            {
                // The button is disabled during the attempt and re-enabled after either outcome.
                // The failure caption is replaced on success or reset in the catch.
                connectDB_B.Content = "连接失败";
                connectDB_B.IsEnabled = false;
                try
                {
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                    builder.DataSource = Input1 ?? "";
                    builder.InitialCatalog = Input2 ?? "";
                    builder.UserID = Input3 ?? "";
                    builder.Password = Input4 ?? "";
                    conn = new SqlConnection(builder.ConnectionString);
                    conn.Open();
                    // The first query reads a table named student. If it fails, the catch undoes
                    // the whole connect even though Open succeeded.
                    SqlDataAdapter da = new SqlDataAdapter("select * from student", conn);
                    System.Data.DataTable dt = new System.Data.DataTable();
                    da.Fill(dt);
                    DataGrid.ItemsSource = dt.DefaultView;

                    connectDB_B.Content = "断开连接";
                    SQL_T.Text = "在此输入SQL语句";
                    SQL_T.IsEnabled = true;
                    execute_B.IsEnabled = true;
                    Setting_B.IsEnabled = false;
                    // Settings are saved only after Open and the first query succeed, so the next
                    // launch starts from values that worked.
                    Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    cfg.AppSettings.Settings["Input1"].Value = Input1;
                    cfg.AppSettings.Settings["Input2"].Value = Input2;
                    cfg.AppSettings.Settings["Input3"].Value = Input3;
                    cfg.AppSettings.Settings["Input4"].Value = Input4;
                    cfg.Save();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "系统提示");
                    // On any failure the connection is closed and the window returns to the
                    // disconnected state so the next click tries again.
                    conn?.Close();
                    connectDB_B.Content = "连接数据库";
                    SQL_T.Text = "未连接数据库";
                    SQL_T.IsEnabled = false;
                    execute_B.IsEnabled = false;
                    DataGrid.ItemsSource = null;
                    Setting_B.IsEnabled = true;
                }
                // Runs after both success and catch, so the button is usable again whatever
                // happened.
                connectDB_B.IsEnabled = true;
            }
            else
            {
                // Disconnect mirrors the catch block's reset, returning every control to the
                // pre-connect state.
                connectDB_B.Content = "连接数据库";
                conn.Close();
                SQL_T.Text = "未连接数据库";
                SQL_T.IsEnabled = false;
                execute_B.IsEnabled = false;
                DataGrid.ItemsSource = null;
                Setting_B.IsEnabled = true;
            }
        }

        private void Execute() 
        {
            // Text that is empty or only whitespace is ignored. Otherwise the untrimmed text is
            // sent as the command.
            if (SQL_T.Text.Trim() != "")
            {
                try
                {
                    // The result replaces the grid's contents. Only SqlException is caught and
                    // shown; the grid keeps its previous rows on error.
                    SqlDataAdapter da = new SqlDataAdapter(SQL_T.Text, conn);
                    System.Data.DataTable dt = new System.Data.DataTable();
                    da.Fill(dt);
                    DataGrid.ItemsSource = dt.DefaultView;
                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message, "系统提示");
                }
            }
        }
    }
}
