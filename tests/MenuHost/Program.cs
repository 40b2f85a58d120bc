// Test helper: shows Viper3_Menu2's mainAppForm in this process, as the program does, then for each command read
// from standard input (click BUTTON, key KEY, devicechange WPARAM) hands it to the form and prints what the menu shows.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

public static class Program
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    [STAThread]
    public static void Main()
    {
        var form = new Viper3_Menu2.mainAppForm();
        form.Show();
        Application.DoEvents();
        Print(form);
        string line;
        while (!form.IsDisposed && (line = Console.ReadLine()) != null)
        {
            string[] command = line.Split(' ');
            if (command[0] == "click")
                Call(form.Controls.Find(command[1], true).Single(), "OnClick", EventArgs.Empty);
            else if (command[0] == "key")
                Call(form, "ProcessDialogKey", Enum.Parse(typeof(Keys), command[1]));
            else if (command[0] == "devicechange")
                Call(form, "WndProc", Message.Create(form.Handle, 0x0219, (IntPtr)Convert.ToInt32(command[1], 16), IntPtr.Zero));
            Application.DoEvents();
            Print(form);
        }
    }

    private static void Call(object target, string method, object argument)
    {
        target.GetType().GetMethods(Any).First(m => m.Name == method && m.GetParameters().Length == 1).Invoke(target, new[] { argument });
    }

    // One line a state: each page's button titles, whether Next and Prev show, and the page on screen.
    private static void Print(Form form)
    {
        if (form.IsDisposed || !form.Visible)
        {
            Console.WriteLine("closed");
            return;
        }
        var tabs = (TabControl)form.Controls.Find("menuPagesTabCtrl", true).Single();
        Console.WriteLine(string.Join(";", tabs.TabPages.Cast<TabPage>().Select(page =>
            page.Name + "=" + string.Join(",", page.Controls.Cast<Control>().Where(c => c.Name.StartsWith("progBtn")).Select(c => c.Text))))
            + ";next=" + form.Controls.Find("nextPageButton", true).Single().Visible
            + ";prev=" + form.Controls.Find("prevPageButton", true).Single().Visible
            + ";tab=" + tabs.SelectedTab.Name);
    }
}
