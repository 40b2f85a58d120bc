/*
 * Holds one program entry: number, title, path, arguments, button, and whether its executable
 * exists.
 */
using System.Windows.Forms;

namespace GlobalInfo
{
    public class progInfo
    {
        public int progNum = 0;
        public string progTitle = null;
        public string progPath = null;
        public string commandLineParams = null;
        public Button progButton = null;
        public bool exeExists = false;
    }
}
