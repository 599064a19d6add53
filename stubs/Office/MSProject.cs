// Stand-in for Project's interop assembly (Microsoft.Office.Interop.MSProject): the application
// object with its name and its command bars, of which "Tools" is Project's menu.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.MSProject
{
	public class Application
	{
		public Application()
		{
			CommandBars = new CommandBars();
			CommandBars.Add("Tools", MsoBarPosition.msoBarTop, true, false).Visible = true;
		}

		public string Name { get { return "Microsoft Project"; } }
		public CommandBars CommandBars { get; private set; }
	}
}
