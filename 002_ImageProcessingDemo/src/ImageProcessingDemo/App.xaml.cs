using System.Windows;

namespace ImageProcessingDemo
{
    public partial class App : Application
    {
    }
}
