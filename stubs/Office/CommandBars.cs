// Stand-in for the Office interop command bars (Microsoft.Office.Core): named bars holding
// controls; a button raises Click when the host executes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	public enum MsoControlType { msoControlButton = 1 }

	public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }

	public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public class CommandBars : IEnumerable
	{
		readonly List<CommandBar> bars = new List<CommandBar>();

		public CommandBar this[object Index]
		{
			get
			{
				// Matches only by name, and a numeric index fails the string cast. Office also
				// accepts a 1-based number here.
				CommandBar bar = bars.Find(b => b.Name == (string)Index);
				if (bar == null)
					throw new ArgumentException("No command bar named " + Index);
				return bar;
			}
		}

		/// <summary>
		/// Position, MenuBar and Temporary are ignored in this stub, while Office uses Position to
		/// place the bar.
		/// </summary>
		public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
		{
			CommandBar bar = new CommandBar(this, (string)Name);
			bars.Add(bar);
			return bar;
		}

		internal void Remove(CommandBar bar)
		{
			bars.Remove(bar);
		}

		public IEnumerator GetEnumerator()
		{
			return bars.ToArray().GetEnumerator();
		}
	}

	public class CommandBar
	{
		readonly CommandBars owner;

		internal CommandBar(CommandBars owner, string name)
		{
			this.owner = owner;
			Name = name;
			Controls = new CommandBarControls();
		}

		public string Name { get; private set; }
		public bool Visible { get; set; }
		public CommandBarControls Controls { get; private set; }

		public void Delete()
		{
			owner.Remove(this);
		}
	}

	public class CommandBarControls : IEnumerable
	{
		readonly List<CommandBarControl> controls = new List<CommandBarControl>();

		public int Count { get { return controls.Count; } }

		/// <summary>
		/// Type is ignored and a button is always made, unlike Office, which creates the control
		/// type asked for.
		/// </summary>
		public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			CommandBarButton button = new CommandBarButton(this);
			controls.Add(button);
			return button;
		}

		internal void Remove(CommandBarControl control)
		{
			controls.Remove(control);
		}

		public IEnumerator GetEnumerator()
		{
			return controls.ToArray().GetEnumerator();
		}
	}

	public class CommandBarControl
	{
		readonly CommandBarControls owner;

		internal CommandBarControl(CommandBarControls owner)
		{
			this.owner = owner;
		}

		public string Caption { get; set; }
		public string Tag { get; set; }
		public bool Visible { get; set; }

		public void Delete(object Temporary)
		{
			owner.Remove(this);
		}
	}

	public class CommandBarButton : CommandBarControl
	{
		internal CommandBarButton(CommandBarControls owner) : base(owner)
		{
		}

		public MsoButtonStyle Style { get; set; }
		public event _CommandBarButtonEvents_ClickEventHandler Click;

		/// <summary>What the host does when the user clicks the button.</summary>
		public void Execute()
		{
			bool cancelDefault = false;
			if (Click != null)
				Click(this, ref cancelDefault);
		}
	}
}
