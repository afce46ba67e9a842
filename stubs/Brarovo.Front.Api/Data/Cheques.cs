// Stand-in for the Brarovo Front host API: extra content a plug-in adds to a cash cheque.
using System.Xml.Linq;

namespace Brarovo.Front.Api.Data.Cheques
{
    public class CashCheque
    {
        /// <summary>
        /// Printed after the cheque: &lt;pair left right&gt; as "left: right", &lt;line/&gt; as a
        /// rule, other elements by their content.
        /// </summary>
        public XElement AfterCheque { get; set; }
    }
}
