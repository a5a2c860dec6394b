using System.Windows;

namespace 学生信息管理系统
{
    public partial class App : Application
    {
    }
}
