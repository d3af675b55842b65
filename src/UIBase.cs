using UnityEngine;

/// <summary>
/// Where a tooltip is drawn relative to the control it explains.
/// </summary>
public enum TooltipPosition
{
	/// <summary>
	/// Under the control, with its top at the vertical offset.
	/// </summary>
	Below,
	/// <summary>
	/// Under the top bar (whose height is the vertical offset), lined up with the control but not
	/// left of the horizontal offset.
	/// </summary>
	Topbar,
	/// <summary>
	/// Right of the side bar (whose width is the horizontal offset), level with the control, which
	/// sits the vertical offset lower on screen than in its area.
	/// </summary>
	Sidebar,
}

/// <summary>
/// Base of the screens' user interfaces: a control's tooltip is shown while the mouse is over it.
/// </summary>
public abstract class UIBase : OrderedBehavior
{
	/// <summary>
	/// Width of a tooltip box.
	/// </summary>
	public float TooltipWidth = 250f;

	/// <summary>
	/// Height of one line of tooltip text.
	/// </summary>
	public float TooltipLineHeight = 20f;

	private string _tooltipText;
	private Rect _tooltipRect;

	public virtual void Update0()
	{
	}

	/// <summary>
	/// Draws the tooltip found in this pass; subclasses draw their controls first and then call this.
	/// </summary>
	public virtual void OnGUI()
	{
		if (_tooltipText != null)
		{
			GUI.Box(_tooltipRect, _tooltipText);
			_tooltipText = null;
		}
	}

	/// <summary>
	/// Gives the last layout control a tooltip, shown when the mouse is over that control.
	/// </summary>
	protected void Tooltip(string text, TooltipPosition position, float offsetHorizontal, float offsetVertical)
	{
		// Layout rects are only real in the repaint pass.
		if (Event.current.type != EventType.Repaint || !MouseOverLastLayoutControl())
			return;

		Rect control = GUILayoutUtility.GetLastRect();
		float x, y;
		switch (position)
		{
			case TooltipPosition.Topbar:
				x = Mathf.Max(control.x, offsetHorizontal);
				y = offsetVertical;
				break;
			case TooltipPosition.Sidebar:
				x = offsetHorizontal;
				y = control.y + offsetVertical;
				break;
			default:
				x = control.x + offsetHorizontal;
				y = offsetVertical;
				break;
		}

		_tooltipText = text;
		_tooltipRect = new Rect(x, y, TooltipWidth, TooltipLineHeight * (text.Split('\n').Length + 1));
	}

	/// <summary>
	/// Whether the mouse is over the last control drawn with GUILayout.
	/// </summary>
	protected bool MouseOverLastLayoutControl()
	{
		return GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition);
	}
}
