/*
 * Lists the categories that messages can be tagged with.
 */
using System.Windows.Forms;

namespace PackageManager
{
    public enum MessageHeader
    {
        ERROR,
        DEBUG,
        TRACE,
        TEST,
        MODEM,
        MESSAGE,
        STATUS,
        TRANSFER,
    }


}
