/*
 * The program's entry.
 */
using System.Windows;

namespace Form
{
    public partial class App : Application
    {
    }
}
