/*
 * Runs the ship builder screen. OnGUI draws a top bar and a sidebar with Unity's immediate-mode
 * GUI, and Update0 turns mouse and key input into edits on the Ship: placing parts through a
 * preview shadow, deleting parts, and adding or removing crew. Every edit is a group of reversible
 * actions. DoOriginalActions, Undo and Redo run a group and push its inverses onto the opposite
 * stack. Each of them sets _needRecalculate, and the next OnGUI refreshes cost, thruster count and
 * contiguity before drawing. OnGUI records during repaint whether the mouse is over a panel, and
 * Update0 reads that flag so that clicks on the panels are not applied to the ship.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using UnityEngine;

/// <summary>
/// Gives the player control over the ship builder GUI.
/// </summary>
[AddComponentMenu("Builder/Builder UI")]
public class BuilderUI : UIBase
{
    /// <summary>
    /// Normal shows the building tools; LoadShip swaps both panels for a cancel button and a list
    /// of saved ship files.
    /// </summary>
    private enum UIMode
    {
        Normal,
        LoadShip,
    }

    /// <summary>
    /// Do applies its change to ui.Ship and returns the action that reverses it, so replaying an
    /// action always yields its own opposite for the other stack.
    /// </summary>
    public abstract class UndoRedoAction
    {
        public abstract UndoRedoAction Do(BuilderUI ui);
    }

    /// <summary>
    /// Holds the prefab, cell and rotation. Do instantiates the part there and returns a
    /// RemovePartAction with the same data, so undoing an add removes whatever part sits at that
    /// cell.
    /// </summary>
    public class AddPartAction : UndoRedoAction
    {
        private readonly ShipPart _partPrefab;
        private readonly int _column;
        private readonly int _row;
        private readonly int _rotation;

        public AddPartAction(ShipPart partPrefab, int column, int row, int rotation)
        {
            // The prefab is carried into the inverse action, which needs it to rebuild the part
            // later.
            if (partPrefab == null)
                throw new ArgumentNullException("partPrefab");

            _partPrefab = partPrefab;
            _column = column;
            _row = row;
            _rotation = rotation;
        }

        public override UndoRedoAction Do(BuilderUI ui)
        {
            ui.Ship.Parts.InstantiatePart(_partPrefab, _column, _row, _rotation);
            return new RemovePartAction(_partPrefab, _column, _row, _rotation);
        }
    }

    public class RemovePartAction : UndoRedoAction
    {
        private readonly ShipPart _partPrefab;
        private readonly int _column;
        private readonly int _row;
        private readonly int _rotation;

        public RemovePartAction(ShipPart partPrefab, int column, int row, int rotation)
        {
            if (partPrefab == null)
                throw new ArgumentNullException("partPrefab");

            _partPrefab = partPrefab;
            _column = column;
            _row = row;
            _rotation = rotation;
        }

        /// <summary>
        /// Finds the part by cell at the time it runs instead of holding an object reference,
        /// because earlier undo or redo steps may have destroyed and recreated the part object at
        /// that cell.
        /// </summary>
        public override UndoRedoAction Do(BuilderUI ui)
        {
            ShipPart originalPart = ui.Ship.Parts.GetPartAt(_column, _row);
            // Unity's Destroy takes effect at the end of the frame, unlike the DestroyImmediate
            // used for people below.
            Destroy(originalPart.gameObject);
            return new AddPartAction(_partPrefab, _column, _row, _rotation);
        }
    }

    /// <summary>
    /// Identified only by the part's cell: Do spawns one person on whatever part is there now, and
    /// its inverse removes one person from that cell.
    /// </summary>
    public class AddPersonAction : UndoRedoAction
    {
        private readonly ColRow _partColRow;

        public AddPersonAction(ColRow partColRow)
        {
            _partColRow = partColRow;
        }

        public override UndoRedoAction Do(BuilderUI ui)
        {
            ShipPart partToSpawnOn = ui.Ship.Parts.GetPartAt(_partColRow);
            partToSpawnOn.SpawnOnePerson();
            return new RemovePersonAction(_partColRow);
        }
    }

    public class RemovePersonAction : UndoRedoAction
    {
        private readonly ColRow _partColRow;

        public RemovePersonAction(ColRow partColRow)
        {
            _partColRow = partColRow;
        }

        public override UndoRedoAction Do(BuilderUI ui)
        {
            ShipPart part = ui.Ship.Parts.GetPartAt(_partColRow);
            // Removes the first person on the part, not a particular one. DestroyImmediate makes
            // the removal happen at once, before the next action of the same group runs; deleting
            // a part with two people queues two of these actions on the same cell.
            DestroyImmediate(part.CurrentPeople.First().gameObject);
            return new AddPersonAction(_partColRow);
        }
    }

    /// <summary>
    /// Serializable so the categories and their part prefabs can be set in the inspector;
    /// _selectedPart indexes into Parts.
    /// </summary>
    [Serializable]
    public class PartCategory
    {
        public string Name;
        public string Description;
        public ShipPart[] Parts;
    }

    /// <summary>
    /// Base of the save file name: ShipFilepath appends ".ship", so renaming in the text field
    /// changes which file Save writes.
    /// </summary>
    private string _name = "Unnamed Ship";

    private UIMode _mode;

    public Texture DeletePartTexture;
    public Texture AddPersonTexture;
    public Texture DeletePersonTexture;

    public PartCategory[] PartCategories;

    public float SidebarWidth = 100;
    public float TopbarHeight = 25;

    /// <summary>
    /// Not serialized, because the ship is built at runtime by Start0 or LoadShip.
    /// </summary>
    [NonSerialized]
    public ShipManager Ship;

    // Debugging
    public int LeftBorder = -50;
    public int RightBorder = 50;
    public int BottomBorder = -50;
    public int TopBorder = 50;

    /// <summary>
    /// Static, so it keeps its value across scene loads. Start2 loads from it once and then clears
    /// it.
    /// </summary>
    public static string LoadShipAtFilepath;

    /// <summary>
    /// Each entry holds the actions of one user operation, already in reverse order of the
    /// original, so running the list front to back undoes the operation correctly.
    /// </summary>
    private readonly Stack<LinkedList<UndoRedoAction>> _undoStack = new Stack<LinkedList<UndoRedoAction>>();
    private readonly Stack<LinkedList<UndoRedoAction>> _redoStack = new Stack<LinkedList<UndoRedoAction>>();

    /// <summary>
    /// Cached totals shown in the top bar, refreshed by RecalculateCost only when _needRecalculate
    /// is set.
    /// </summary>
    private int _cost;
    private int _partOnlyCost;
    private int _peopleOnlyCost;
    private float _partsMass;
    private int _numThrusters;

    /// <summary>
    /// Index into PartCategories, or PartCategories.Length for the People tab. _selectedPart is an
    /// index into that category's Parts, or -1 for the delete tool.
    /// </summary>
    private int _selectedCategory;
    private int _selectedPart;
    private bool _deletePersonSelected;

    /// <summary>
    /// Preview object that follows the cursor. _curShadowPrefab records which prefab it was made
    /// from, so the preview is rebuilt only when the selected part type changes.
    /// </summary>
    private BuilderShadow _curShadow;
    private BuilderShadow _curShadowPrefab;

    /// <summary>
    /// Written only during Repaint events and read by Update0, so it reflects the layout of the
    /// last repaint.
    /// </summary>
    private bool _mouseOverGui;
    /// <summary>
    /// Set by every edit and load, then consumed at the start of the next OnGUI.
    /// </summary>
    private bool _needRecalculate;
    private bool _contiguityInvalid;

    /// <summary>
    /// True only while the top bar is being laid out, so Tooltip can tell which panel the current
    /// control belongs to.
    /// </summary>
    private bool _drawingTopbar;

    /// <summary>
    /// Shared by every sidebar scroll view; reset whenever the category or mode changes, so a new
    /// list starts at the top.
    /// </summary>
    private Vector2 _scrollPos;

    /// <summary>
    /// Gets a global reference to the current (only) BuilderUI object.
    /// </summary>
    public static BuilderUI Current { get; private set; }

    /// <summary>
    /// Uses the contiguity result from the last recalculation, together with a live check that a
    /// Bridge exists.
    /// </summary>
    public bool IsShipValid { get { return !this._contiguityInvalid && this.Ship.Bridge != null; } }
    public string ShipFilepath { get { return this._name + ".ship"; } }

    /// <summary>
    /// Yields null when the index equals PartCategories.Length, which is the People tab.
    /// </summary>
    public PartCategory SelectedCategory { get { return this._selectedCategory < this.PartCategories.Length ? this.PartCategories[this._selectedCategory] : null; } }
    public bool IsPeopleSelected { get { return this._selectedCategory == this.PartCategories.Length; } }
    /// <summary>
    /// Null on the People tab and for the delete tool (-1).
    /// </summary>
    public ShipPart SelectedPart { get { return this.SelectedCategory != null && this._selectedPart >= 0 ? this.SelectedCategory.Parts[this._selectedPart] : null; } }
    public bool IsDeletePartSelected { get { return this.SelectedCategory != null && this._selectedPart == -1; } }
    public bool IsAddPersonSelected { get { return this.IsPeopleSelected && !this._deletePersonSelected; } }
    public bool IsDeletePersonSelected { get { return this.IsPeopleSelected && this._deletePersonSelected; } }

    /// <summary>
    /// Only the first enabled instance becomes Current; later instances leave it unchanged.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        if (Current == null)
            Current = this;
    }

    /// <summary>
    /// Clears Current only when it points to this instance, so disabling another instance has no
    /// effect on it.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();

        if (Current == this)
            Current = null;
    }

    /// <summary>
    /// Creates an empty ship when none is assigned, so the GUI code, which reads Ship freely, has
    /// one to work on.
    /// </summary>
    public void Start0()
    {
        if (this.Ship == null)
            this.Ship = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab);
    }

    /// <summary>
    /// Loads a pending file path and then clears it, so the next builder load starts empty unless a
    /// path is set again.
    /// </summary>
    public void Start2()
    {
        if (LoadShipAtFilepath != null)
        {
            this.LoadShip(LoadShipAtFilepath);
            LoadShipAtFilepath = null;
        }
    }

    /// <summary>
    /// Recalculates before drawing so the labels below show the state after this frame's edits.
    /// </summary>
    public override void OnGUI()
    {
        if (this._needRecalculate)
        {
            this.RecalculateCost();
            this.RecalculateNumThrusters();
            this.RecalculateContiguity();
            this._needRecalculate = false;
        }

        this._drawingTopbar = true;
        var topbarRect = new Rect(0, 0, Screen.width, this.TopbarHeight);
        GUI.Box(topbarRect, string.Empty);
        GUILayout.BeginArea(topbarRect);
        GUILayout.BeginHorizontal();

        // Mouse hit-testing happens only on Repaint, so layout and input events in the same frame
        // don't overwrite the value.
        if (Event.current.type == EventType.Repaint)
            this._mouseOverGui = topbarRect.Contains(Event.current.mousePosition);

        switch (this._mode)
        {
            case UIMode.Normal:
                this.OnTopbarModeNormal();
                break;
            case UIMode.LoadShip:
                this.OnTopbarModeLoadShip();
                break;
        }

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
        this._drawingTopbar = false;

        var sidebarRect = new Rect(0, this.TopbarHeight, this.SidebarWidth, Screen.height - this.TopbarHeight);
        GUI.Box(sidebarRect, string.Empty);
        GUILayout.BeginArea(sidebarRect);

        // ORed with the top bar result, so being over either panel counts as over the GUI.
        if (Event.current.type == EventType.Repaint)
            this._mouseOverGui = this._mouseOverGui || sidebarRect.Contains(Event.current.mousePosition);

        switch (this._mode)
        {
            case UIMode.Normal:
                this.OnSidebarModeNormal();
                break;
            case UIMode.LoadShip:
                this.OnSidebarModeLoadShip();
                break;
        }

        GUILayout.EndArea();

        // Draws the help text at 66% opacity over the view area to the right of the sidebar and
        // below the top bar, then restores the colour.
        if (Settings.ShowHints)
        {
            var origColor = GUI.color;
            var hintColor = origColor;
            hintColor.a = 0.66f;
            GUI.color = hintColor;
            var rect = new Rect(
                this.SidebarWidth,
                this.TopbarHeight,
                Screen.width - this.SidebarWidth,
                Screen.height - this.TopbarHeight);
            GUI.Label(rect,
                "Use the arrow keys or click-and-drag the middle mouse button to pan the view.\r\n" +
                "Use the mouse scroll wheel or +/- keys to zoom in and out.\r\n" +
                "Press F to focus the camera on your ship.");
            GUI.color = origColor;
        }

        base.OnGUI();
    }

    /// <summary>
    /// Each Tooltip call comes right after the control it describes.
    /// </summary>
    public void OnTopbarModeNormal()
    {
        if (GUILayout.Button("Main Menu"))
        {
            SceneLoader.LoadMainMenu();
        }

        this.Tooltip("Return to the main menu without saving changes.");
        
        this._name = GUILayout.TextField(this._name);

        this.Tooltip("The name of your ship. Make sure it's unique!");

        if (GUILayout.Button("New"))
        {
            this.NewShip();
        }

        this.Tooltip("Clears the builder so that a new ship can be built from scratch.");

        // Save

        GUI.enabled = this.IsShipValid;
        // Saving is disabled while the ship fails IsShipValid, and the tooltip then explains why.
        if (GUILayout.Button("Save"))
        {
            this.SaveShip();
        }
        if (this.IsShipValid)
            this.Tooltip("Saves the ship to a file so that it can be loaded later.\n\n" + this.ShipFilepath);
        else
            this.Tooltip("Your ship is currently invalid and cannot be saved.");
        GUI.enabled = true;

        // Save & test

        GUI.enabled = this.IsShipValid;
        // Saves first, so the test scene opens the file that was just written.
        if (GUILayout.Button("Save & Test"))
        {
            this.SaveShip();
            SceneLoader.LoadGame(this.ShipFilepath, true);
        }
        if (this.IsShipValid)
            this.Tooltip("Saves the ship to a file and then launches the ship testing environment.\n\n" + this.ShipFilepath);
        else
            this.Tooltip("Your ship is currently invalid and cannot be saved or tested.");
        GUI.enabled = true;

        // Load

        if (GUILayout.Button("Load"))
        {
            // Switches both panels to the file list; the scroll position is reset for that list.
            this._mode = UIMode.LoadShip;
            this._scrollPos = Vector2.zero;
        }

        this.Tooltip("Load a previously-saved ship.");

        // Undo/Redo
        GUI.enabled = this._undoStack.Count > 0;
        // The Undo button is enabled only when the undo stack has entries, and Redo (below) only
        // when the redo stack does, because Undo and Redo pop without checking.
        GUILayout.BeginHorizontal();

        if (GUILayout.Button("Undo"))
        {
            this.Undo();
        }

        this.Tooltip("Undo the last action. (ctrl-z)");

        GUI.enabled = this._redoStack.Count > 0;

        if (GUILayout.Button("Redo"))
        {
            this.Redo();
        }

        this.Tooltip("Redo an undone action. (ctrl-y)");

        GUILayout.EndHorizontal();
        GUI.enabled = true;
        
        // Cost, Crew

        GUILayout.Label("Cost: $" + this._cost + " mil.");
        // The hover text splits the total into part and crew costs, which add up to _cost.
        this.Tooltip("The total cost to construct and crew the ship.\n\nParts: $" + this._partOnlyCost + "\nPeople: $" + this._peopleOnlyCost);

        GUILayout.Label("Parts: " + this.Ship.Parts.Count);
        this.Tooltip("The total number of parts on the ship.\n\nCost: $" + this._partOnlyCost + "\nMass: " + this._partsMass);

        // The crew count comes from Person.AllPeople, while the cost uses Ship.People.Count.
        GUILayout.Label("Crew: " + Person.AllPeople.Count);
        this.Tooltip("The total number of crewmembers on the ship.\n\nCost: $" + this._peopleOnlyCost);

        var maxThrust = Constants.Global.LimitThrusters;
        GUILayout.Label("Thrusters: " + this._numThrusters + " / " + maxThrust);
        this.Tooltip("The total number of thruster parts on the ship. You can have no more than " + maxThrust + " thrusters of any size.");

        // The "Button" style makes this toggle look like a button that stays pressed.
        Settings.ShowHints = GUILayout.Toggle(Settings.ShowHints, "?", "Button");
        this.Tooltip("When enabled, shows instructional hints.");
    }

    /// <summary>
    /// Draws one toggle per category plus an extra "People" toggle with index
    /// PartCategories.Length, then the tools for the chosen tab, the rotate buttons and the
    /// validity warnings.
    /// </summary>
    public void OnSidebarModeNormal()
    {
        // --- Things to build ---

        var origSelectedCategory = this._selectedCategory;

        for (int i = 0, count = this.PartCategories.Length; i < count; ++i)
        {
            var partCategory = this.PartCategories[i];
            if (GUILayout.Toggle(this._selectedCategory == i, partCategory.Name, "Button"))
            {
                this._selectedCategory = i;
            }
            this.Tooltip(partCategory.Description);
        }

        if (GUILayout.Toggle(this._selectedCategory == this.PartCategories.Length, "People", "Button"))
        {
            this._selectedCategory = this.PartCategories.Length;
        }

        // Changing tab selects the first part and scrolls back to the top.
        if (origSelectedCategory != this._selectedCategory)
        {
            this._selectedPart = 0;
            this._scrollPos = Vector2.zero;
        }

        this.Tooltip("People are used to operate, supply, and maintain the parts of the ship. They are its life and blood.");

        if (this.SelectedCategory != null)
        {
            this._scrollPos = GUILayout.BeginScrollView(this._scrollPos, false, true);

            // Sizes buttons for two columns; with SidebarWidth 100 each button is at most 36
            // pixels.
            var buttonPixels = (this.SidebarWidth / 2.0f) - 14;

            GUILayout.BeginHorizontal();

            if (GUILayout.Toggle(this._selectedPart == -1, this.DeletePartTexture, "Button",
                GUILayout.MaxWidth(buttonPixels), GUILayout.MaxHeight(buttonPixels)))
            {
                this._selectedPart = -1;
            }

            this.Tooltip("When selected, click on a part to delete it. You can also right-click on a part to delete it at any time.");

            for (int i = 0, count = this.SelectedCategory.Parts.Length; i < count; ++i)
            {
                var partType = this.SelectedCategory.Parts[i];

                // While the ship has no parts, only prefabs with a Bridge component are enabled,
                // so the first part placed must be a cockpit.
                GUI.enabled = this.Ship.Parts.Count > 0 || partType.GetComponent<Bridge>() != null;
                if (GUILayout.Toggle(this._selectedPart == i, partType.BuilderIcon, "Button",
                    GUILayout.MaxWidth(buttonPixels), GUILayout.MaxHeight(buttonPixels)))
                {
                    this._selectedPart = i;
                }
                if (GUI.enabled)
                {
                    // Holding P shows zero crew here, matching placement in Update0, which skips
                    // the crew actions while P is held.
                    var crewAmount = Input.GetKey(KeyCode.P) ? 0 : partType.PeopleToSpawn;
                    var crewCost = crewAmount * Constants.Global.PersonCost;
                    var totalCost = partType.Cost + crewCost;
                    this.Tooltip(partType.name + "\n\n" + partType.Description + "\n\nBase Cost: $" + partType.Cost + "\nCrew: " + crewAmount + " ($" + crewCost + ")\nTotal Cost: $" + totalCost);
                }
                else
                {
                    this.Tooltip("You must first add a Cockpit part to the ship.");
                }
                GUI.enabled = true;

                // Starts a new row after each even index unless it is the last part. With four
                // parts the rows are [delete, p0], [p1, p2], [p3].
                if (i % 2 == 0 && i < this.SelectedCategory.Parts.Length - 1)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }
            
            GUILayout.EndHorizontal();
            
            GUILayout.EndScrollView();
        }
        else if (this.IsPeopleSelected)
        {
            this._scrollPos = GUILayout.BeginScrollView(this._scrollPos, false, true);

            var buttonPixels = (this.SidebarWidth / 2.0f) - 14;

            GUILayout.BeginHorizontal();

            // Both person toggles write the one _deletePersonSelected flag, so exactly one of them
            // is ever active.
            if (GUILayout.Toggle(!this._deletePersonSelected, this.AddPersonTexture, "Button",
                GUILayout.MaxWidth(buttonPixels), GUILayout.MaxHeight(buttonPixels)))
            {
                this._deletePersonSelected = false;
            }

            this.Tooltip("Click on a part to add a person to it. ($" + Constants.Global.PersonCost + ")");

            if (GUILayout.Toggle(this._deletePersonSelected, this.DeletePersonTexture, "Button",
                GUILayout.MaxWidth(buttonPixels), GUILayout.MaxHeight(buttonPixels)))
            {
                this._deletePersonSelected = true;
            }

            this.Tooltip("Click on a part to remove a person from it. (-$" + Constants.Global.PersonCost + ")\n\n" + "Hold P while placing parts to prevent adding people.");

            GUILayout.EndHorizontal();

            GUILayout.EndScrollView();
        }

        // Rotate buttons
        if (this.SelectedCategory != null)
        {
            // Without a preview, as with the delete tool, the buttons are disabled. The comma and
            // period keys are checked separately from the buttons, hence the null checks inside.
            if (this._curShadow == null)
                GUI.enabled = false;

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("<") ||
                Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Comma)
            {
                if (this._curShadow != null)
                {
                    // Adding 1 turns the part counter-clockwise and subtracting 1 turns it
                    // clockwise. BoundRotation is called after each step.
                    this._curShadow.Rotation += 1;
                    this._curShadow.BoundRotation();
                }
            }
            this.Tooltip("Rotate the selected part counter-clockwise. (<)");

            if (GUILayout.Button(">") ||
                Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Period)
            {
                if (this._curShadow != null)
                {
                    this._curShadow.Rotation -= 1;
                    this._curShadow.BoundRotation();
                }
            }
            this.Tooltip("Rotate the selected part clockwise. (>)");
            GUILayout.EndHorizontal();

            GUI.enabled = true;
        }
        
        // IsShipValid

        if (this._contiguityInvalid)
        {
            var origColor = GUI.color;
            GUI.color = UnityEngine.Color.red;
            GUILayout.Label("Ship not contiguous.");
            GUI.color = origColor;
            this.Tooltip("The ship must be one completely-attached piece.");
        }

        // Checked live on every draw, not cached.
        if (this.Ship.Bridge == null)
        {
            var origColor = GUI.color;
            GUI.color = UnityEngine.Color.red;
            GUILayout.Label("Ship has no Cockpit.");
            GUI.color = origColor;
            this.Tooltip("The ship must have exactly one Cockpit part.");
        }
    }

    public void OnTopbarModeLoadShip()
    {
        if (GUILayout.Button("Cancel", GUILayout.Width(150)))
        {
            this._mode = UIMode.Normal;
            this._scrollPos = Vector2.zero;
        }
    }

    /// <summary>
    /// Rescans the working directory for *.ship files on every GUI event. Choosing one reloads the
    /// builder scene with that file's path.
    /// </summary>
    public void OnSidebarModeLoadShip()
    {
        this._scrollPos = GUILayout.BeginScrollView(this._scrollPos);

        foreach (var filePath in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.ship"))
        {
            var absPath = new AbsolutePath(filePath);

            if (GUILayout.Button(absPath.FilenameWithoutExtension))
            {
                SceneLoader.LoadBuilder(absPath);
            }

            this.Tooltip(absPath.Filename);
        }

        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Ctrl+Z undoes; Ctrl+Y or Ctrl+Shift+Z redoes. Shift is excluded from the undo test so
    /// Ctrl+Shift+Z reaches the redo branch. These shortcuts are skipped when running inside the
    /// editor.
    /// </summary>
    public override void Update0()
    {
        base.Update0();

        // Undo/Redo shortcuts
        if (!Application.isEditor)
        {
            if (Util.ControlKey && !Util.ShiftKey && Input.GetKeyDown(KeyCode.Z) && this._undoStack.Count > 0)
            {
                this.Undo();
            }
            else if (Util.ControlKey &&
                (Input.GetKeyDown(KeyCode.Y) ||
                 Util.ShiftKey && Input.GetKeyDown(KeyCode.Z)))
            {
                if (this._redoStack.Count > 0)
                    this.Redo();
            }
        }

        // On the People tab the part preview is removed. A right click applies the opposite of the
        // selected person tool, so either action is available without switching tools.
        if (this.IsPeopleSelected)
        {
            if (!this._mouseOverGui)
            {
                if (this._curShadow != null)
                {
                    Destroy(this._curShadow.gameObject);
                    this._curShadow = null;
                    this._curShadowPrefab = null;
                }

                if (Util.LeftClickDown && this.IsAddPersonSelected || Util.RightClickDown && this.IsDeletePersonSelected)
                {
                    var colRow = this.Ship.ColRowAtScreenPoint(Input.mousePosition);

                    var part = this.Ship.Parts.GetPartAt(colRow);
                    if (part != null)
                    {
                        var action = new LinkedList<UndoRedoAction>();
                        action.AddLast(new AddPersonAction(colRow));
                        this.DoOriginalActions(action);
                    }
                }
                else if (Util.LeftClickDown && this.IsDeletePersonSelected || Util.RightClickDown && this.IsAddPersonSelected)
                {
                    var colRow = this.Ship.ColRowAtScreenPoint(Input.mousePosition);

                    var part = this.Ship.Parts.GetPartAt(colRow);
                    // Removes a person only when the part has someone on it, so RemovePersonAction
                    // always finds one.
                    if (part != null && part.CurrentPeople.Any())
                    {
                        var action = new LinkedList<UndoRedoAction>();
                        action.AddLast(new RemovePersonAction(colRow));
                        this.DoOriginalActions(action);
                    }
                }
            }
        }
        else if (this.IsDeletePartSelected || (Util.RightClick && this.SelectedCategory != null))
        {
            if (!this._mouseOverGui)
            {
                if (this._curShadow != null)
                {
                    Destroy(this._curShadow.gameObject);
                    this._curShadow = null;
                    this._curShadowPrefab = null;
                }

                if (Util.LeftClick || Util.RightClick)
                {
                    var colRow = this.Ship.ColRowAtScreenPoint(Input.mousePosition);

                    var part = this.Ship.Parts.GetPartAt(colRow);
                    if (part != null)
                    {
                        var action = new LinkedList<UndoRedoAction>();

                        // Remove any people on the part
                        for (int i = 0, count = part.CurrentPeople.Count(); i < count; ++i)
                        {
                            action.AddLast(new RemovePersonAction(colRow));
                        }

                        // Uses the part's OriginalPrefab and its own cell and rotation, so undo
                        // rebuilds the same part type facing the same way.
                        action.AddLast(new RemovePartAction(part.OriginalPrefab, part.Column, part.Row, part.Rotation));
                        this.DoOriginalActions(action);
                    }
                }
            }
        }
        else if (this.SelectedPart != null)
        {
            var curPartType = this.SelectedPart;

            // Rebuilds the preview only when the selected type uses a different shadow prefab, and
            // copies the selected part type into it.
            if (this._curShadowPrefab != curPartType.BuilderShadow)
            {
                if (this._curShadow != null)
                {
                    Destroy(this._curShadow.gameObject);
                }

                this._curShadowPrefab = curPartType.BuilderShadow;
                this._curShadow = (BuilderShadow)OrderedBehavior.Instantiate(this._curShadowPrefab);
                // ReSharper disable once PossibleNullReferenceException
                this._curShadow.OriginalPrefab = curPartType;
            }

            if (!this._mouseOverGui)
            {
                // The group is [AddPart, AddPerson × PeopleToSpawn] on the preview's cell, and its
                // undo list runs the person removals before the part removal.
                if (Util.LeftClick && this._curShadow.CanPlaceHere())
                {
                    var action = new LinkedList<UndoRedoAction>();
                    action.AddLast(new AddPartAction(curPartType, this._curShadow.Column, this._curShadow.Row, this._curShadow.Rotation));

                    if (!Input.GetKey(KeyCode.P))
                    for (int i = 0; i < curPartType.PeopleToSpawn; ++i)
                    {
                        action.AddLast(new AddPersonAction(new ColRow(this._curShadow.Column, this._curShadow.Row)));
                    }

                    this.DoOriginalActions(action);
                }
            }
        }
    }

    /// <summary>
    /// Reloads the builder scene with no file, so Start2 finds no path and the new scene starts
    /// with an empty ship.
    /// </summary>
    public void NewShip()
    {
        SceneLoader.LoadBuilder(null);
    }

    public void SaveShip()
    {
        this.Ship.SaveToFile(this.ShipFilepath);
    }

    /// <summary>
    /// Replaces the current ship with a fresh empty one before loading into it, takes the ship name
    /// from the file name, and flags the totals for recalculation.
    /// </summary>
    public void LoadShip(string filepath)
    {
        if (this.Ship != null)
        {
            Destroy(this.Ship.gameObject);
        }

        this.Ship = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab);

        var absPath = new AbsolutePath(filepath);
        this.Ship.LoadFromFile(absPath);
        this._name = absPath.FilenameWithoutExtension;
        this._needRecalculate = true;
    }

    /// <summary>
    /// Runs a newly made group. AddFirst stores the inverses in reverse order, so for [A, B] the
    /// undo entry is [undo B, undo A].
    /// </summary>
    public void DoOriginalActions(LinkedList<UndoRedoAction> actions)
    {
        var undoActions = new LinkedList<UndoRedoAction>();
        foreach (var action in actions)
        {
            var undoAction = action.Do(this);
            undoActions.AddFirst(undoAction);
        }

        // Undo actions need to be done in reverse order
        this._undoStack.Push(undoActions);

        // Abandon redo timeline
        this._redoStack.Clear();
        this._needRecalculate = true;
    }

    /// <summary>
    /// Needs a non-empty undo stack, because Stack.Pop throws when empty. The inverses are again
    /// reversed, so the redo entry replays the original order.
    /// </summary>
    public void Undo()
    {
        var undoActions = this._undoStack.Pop();

        var redoActions = new LinkedList<UndoRedoAction>();
        foreach (var action in undoActions)
        {
            var redoAction = action.Do(this);
            redoActions.AddFirst(redoAction);
        }

        this._redoStack.Push(redoActions);
        this._needRecalculate = true;
    }

    /// <summary>
    /// Mirror of Undo: needs a non-empty redo stack and pushes the reversed inverses back onto the
    /// undo stack.
    /// </summary>
    public void Redo()
    {
        var redoActions = this._redoStack.Pop();

        var undoActions = new LinkedList<UndoRedoAction>();
        foreach (var action in redoActions)
        {
            var undoAction = action.Do(this);
            undoActions.AddFirst(undoAction);
        }

        this._undoStack.Push(undoActions);
        this._needRecalculate = true;
    }

    /// <summary>
    /// Sums part costs, then adds PersonCost for each person on Ship.People. For example, parts
    /// costing 10, 20 and 5 with two crew give 35 plus 2 × PersonCost.
    /// </summary>
    public void RecalculateCost()
    {
        this._cost = 0;
        this._partOnlyCost = 0;
        this._peopleOnlyCost = 0;

        foreach (var part in this.Ship.Parts)
        {
            this._partOnlyCost += part.Cost;
        }
        this._cost += this._partOnlyCost;

        this._peopleOnlyCost += this.Ship.People.Count * Constants.Global.PersonCost;
        this._cost += this._peopleOnlyCost;

        this._partsMass = this.Ship.Parts.GetTotalMass();
    }

    /// <summary>
    /// Counts parts whose LimitByType is Thruster; the limit is only shown next to this count in
    /// the top bar.
    /// </summary>
    public void RecalculateNumThrusters()
    {
        this._numThrusters = this.Ship.Parts.Count(part => part.LimitByType == PartLimitType.Thruster);
    }

    /// <summary>
    /// Collects every part reachable from the cockpit through MarkContiguousParts and marks all
    /// others invalid. With no cockpit the set stays empty, so every part is marked invalid. Each
    /// part's material is then refreshed to show its state.
    /// </summary>
    public void RecalculateContiguity()
    {
        this._contiguityInvalid = false;

        var contiguousParts = new HashSet<ShipPart>();
        if (this.Ship.Bridge != null)
        {
            this.Ship.Bridge.GetComponent<ShipPart>().MarkContiguousParts(contiguousParts);
        }

        foreach (ShipPart part in this.Ship.Parts)
        {
            if (!contiguousParts.Contains(part))
            {
                part.IsInvalid = true;
                this._contiguityInvalid = true;
            }
            else
            {
                part.IsInvalid = false;
            }

            part.UpdateMaterial();
        }
    }

    /// <summary>
    /// Places the tooltip by the panel being drawn, judged by _drawingTopbar.
    /// </summary>
    protected void Tooltip(string text)
    {
        this.Tooltip(text, this._drawingTopbar ? TooltipPosition.Topbar : TooltipPosition.Sidebar, this.SidebarWidth, this.TopbarHeight);
    }
}
