/*
 * Runs the GUI: it keeps the top-level GUI objects by name and drives their setup, per-frame
 * updates and drawing. It registers itself as the IFWGui service and as a game component. Objects
 * come from XML through LoadXml, LoadObject and CreateObject, or are passed in through AddWindow.
 * Only objects without a parent go into the keyed list and the two order lists; children get their
 * parent and are not tracked here. Initialize and LoadContent hand setup, the shared SpriteBatch
 * and graphics loading to every registered object, and AddWindow repeats whichever of those steps
 * this component has already reached. The update order is kept as the reverse of the draw order,
 * so the window drawn last, on top, is the first offered mouse and keyboard input; BringToTop
 * moves a window to both of those ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;
using CYNORIA.FWInput;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
    // The gui manager.
    //
    public class FWGui : DrawableGameComponent, IFWGui
    {
        protected IFWInput m_FWInput;
        protected FWSkin m_Skin;
        protected SpriteBatch m_SpriteBatch;
        /// <summary>
        /// Keyed by object name, with parentless objects only. SortedList.Add throws
        /// ArgumentException on a duplicate key, which CreateObject does not check for.
        /// </summary>
        protected SortedList<string, FWGuiObject> m_slObjectList;       //All GUI windows.
        /// <summary>
        /// Windows are drawn from first to last, so the last entry ends up on top. Every access
        /// here is wrapped in a lock on this list.
        /// </summary>
        protected LinkedList<string> m_DrawOrder;                       //All drawn windows
        /// <summary>
        /// Kept as the reverse of the draw order: new and raised windows go to the front, so the
        /// topmost window is updated first.
        /// </summary>
        protected LinkedList<string> m_UpdateOrder;                     //All updated windows
        /// <summary>
        /// Passed by ref to each object's UpdateObject. An object may set Handling; Update then
        /// turns that into AlreadyHandled before the next object runs.
        /// </summary>
        protected FWInputHandleState    m_MouseHandled,
                                        m_KeyboardHandled;
        /// <summary>
        /// AddWindow compares this with &gt;=, which relies on Ready ranking above Initialized in
        /// the enum.
        /// </summary>
        protected ComponentState m_State;                               // Current component state.
        /// <summary>
        /// Recomputed from scratch on every Update.
        /// </summary>
        protected bool m_bGuiOpen = false;                              // Are any windows open?

        public bool IsGuiOpen { get { return m_bGuiOpen; } }

        //------------------------------------------------------- Constructor ---
        public FWGui(Game game) : base(game) 
        {
            m_FWInput = (IFWInput)Game.Services.GetService(typeof(IFWInput));
            // Registers as the GUI service before any objects are created, so other code can find
            // it through Game.Services.
            Game.Services.AddService(typeof(IFWGui), this);
            Game.Exiting += new EventHandler(OnExit);
            // Joining Game.Components is what makes the game call Initialize, LoadContent, Update
            // and Draw on this component.
            Game.Components.Add(this);

            m_slObjectList = new SortedList<string, FWGuiObject>();
            m_DrawOrder = new LinkedList<string>();
            m_UpdateOrder = new LinkedList<string>();

            // These are the component-level orders among all game components. The high DrawOrder
            // paints the GUI after components with lower values.
            UpdateOrder = 3;            //near the end
            DrawOrder = 999980;          //near the end

            FWDebug.Info("Create Skin manager.");
            // The FWSkin constructor registers the IFWSkin service, so the skin is available as
            // soon as this constructor returns.
            m_Skin = new FWSkin(Game);
        }

        //---------------------------------------------------------- Init GUI ---
        public override void Initialize()
        {
            m_Skin.Initialize();

            // Covers objects created before Initialize, for example by LoadXml. Windows added
            // later are initialised by AddWindow instead.
            foreach (FWGuiObject obj in m_slObjectList.Values)
            {
                obj.Initialize();
            }

            m_State = ComponentState.Initialized;
            base.Initialize();
        }

        //-------------------------------------------------------- Load content ---
        protected override void LoadContent()
        {
            IFWText text = (IFWText)Game.Services.GetService(typeof(IFWText));
            text.LoadFont(m_Skin.Font);

            m_Skin.LoadTexture();
            // The SpriteBatch only exists from here on. Objects created earlier were given a null
            // m_SpriteBatch in CreateObject, which is why the loop below assigns it again.
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);

            foreach (FWGuiObject obj in m_slObjectList.Values)
            {
                obj.SpriteBatch = m_SpriteBatch;
                obj.LoadGraphics();
            }

            m_State = ComponentState.Ready;
            base.LoadContent();
        }

        //------------------------------------------------------ Unload content ---
        protected override void UnloadContent()
        {
            foreach (FWGuiObject obj in m_slObjectList.Values)
            {
                obj.UnloadGraphics();
            }

            // Dropping back to Initialized means that AddWindow will still initialise new windows
            // but will not load their graphics until content is loaded again.
            m_State = ComponentState.Initialized;
            m_SpriteBatch.Dispose();
            
            base.UnloadContent();
        }

        //------------------------------------------------------------ Update ---
        public override void Update(GameTime gameTime)
        {

            // The loop runs over a snapshot, so calls that reorder m_UpdateOrder during an
            // object's update (such as BringToTop) don't break the enumeration.
            string[] sOrder = new string[m_UpdateOrder.Count];
            m_UpdateOrder.CopyTo(sOrder, 0);
            
            m_bGuiOpen = false;
            m_MouseHandled = FWInputHandleState.NotHandled;
            m_KeyboardHandled = FWInputHandleState.NotHandled;

            foreach (string win in sOrder)
            {

                // Example: window A sets the mouse state to Handling while it updates. Before
                // window B runs, the state becomes AlreadyHandled, so B and every later window see
                // that the input is taken.
                if (m_MouseHandled == FWInputHandleState.Handling) { m_MouseHandled = FWInputHandleState.AlreadyHandled; } //do not process the rest
                if (m_KeyboardHandled == FWInputHandleState.Handling) { m_KeyboardHandled = FWInputHandleState.AlreadyHandled; } //do not process the rest

                if (m_slObjectList[win].IsReady) 
                {
                    m_slObjectList[win].UpdateObject(gameTime, ref m_MouseHandled, ref m_KeyboardHandled);
                    // m_bGuiOpen ends up true if at least one ready object of type Window is
                    // visible.
                    if (m_slObjectList[win].ObjectType == FWGuiTypes.Window && m_slObjectList[win].Visible) { m_bGuiOpen = true; } //Are any GUI windows open?
                }

            }

            base.Update(gameTime);
        }

        //------------------------------------------------------------ Render ---
        public override void Draw(GameTime gameTime)
        {

            base.Draw(gameTime);

            // All ready objects draw inside this one Begin/End pair, using the shared batch with
            // alpha blending.
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            lock (m_DrawOrder)
            {
                foreach (string win in m_DrawOrder)
                {
                    if (m_slObjectList[win].IsReady)
                        m_slObjectList[win].Draw(gameTime);
                }
            }

            m_SpriteBatch.End();
        }

        //--------------------------------------------------- Try to Load Xml ---
        public bool LoadXml(string xmlFile)
        {
            
            XmlDocument doc = new XmlDocument();
            // XmlDocument.Load throws if the file is missing or malformed; that exception
            // propagates to the caller.
            doc.Load(xmlFile);

            XmlElement rootElement = doc.DocumentElement;
            // This absolute path only matches object elements directly under a root element named
            // gui.
            XmlNodeList guiElements = rootElement.SelectNodes("/gui/object");
            foreach (XmlNode e in guiElements)
            {
                // Loading stops at the first failure. Objects created before it stay registered.
                if (!LoadObject((XmlElement)e, null))
                {
                    FWDebug.Error("Failed to load element.");
                    return false;
                }
            }

            return true;
        }

        //-------------------------------------------------- Load Xml Object ---
        public bool LoadObject(XmlElement xml, FWGuiObject parent)
        {

            string sName = xml.GetAttribute("name");
            // The type attribute is an integer cast to FWGuiTypes. A missing attribute gives an
            // empty string, and Convert.ToInt32 throws FormatException on it. A number with no
            // case in CreateObject makes that method return null.
            FWGuiTypes type = (FWGuiTypes) Convert.ToInt32(xml.GetAttribute("type"));

            FWGuiObject obj = CreateObject(sName, type, parent);
            if (obj == null)
            {
                FWDebug.Error("There was an error creating the gui object.");
                return false;
            }

            // Only direct setting children are read, and they are applied in document order.
            XmlNodeList nl = xml.SelectNodes("setting");
            foreach (XmlNode n in nl)
            {
                XmlElement e = (XmlElement)n;
                obj.ProcessSetting(e.GetAttribute("name"), e.InnerText);
            }

            // Nested objects are created with obj as their parent, so CreateObject does not
            // register them in this class's lists.
            nl = xml.SelectNodes("children/object");
            foreach (XmlNode n in nl)
            {
                XmlElement e = (XmlElement)n;
                if (!LoadObject(e, obj))
                {
                    FWDebug.Error("Failed to load the xml child.");
                    return false;
                }
            }

            return true;
        }

        //------------------------------------------------- Create a gui object ---
        protected FWGuiObject CreateObject(string name, FWGuiTypes type, FWGuiObject parent) 
        {
            FWGuiObject obj = null;

            switch (type)
            {
                case FWGuiTypes.Window: obj = new FWGuiWindow(Game, name, parent); break;

                case FWGuiTypes.TextBox: obj = new FWGuiTextBox(Game, name, parent); break;
                case FWGuiTypes.TextBoxMM: obj = new FWGuiTextBoxMM(Game, name, parent); break;
                case FWGuiTypes.Label: obj = new FWGuiLabel(Game, name, parent); break;

                case FWGuiTypes.Button: obj = new FWGuiButton(Game, name, parent); break;
                case FWGuiTypes.Slider: obj = new FWGuiSlider(Game, name, parent); break;
                case FWGuiTypes.GameButton: obj = new FWGuiGameButton(Game, name, parent, "1"); break;
                case FWGuiTypes.CheckBox: obj = new FWGuiCheckBox(Game, name, parent); break;

            }
            // A type with no matching case creates nothing; the caller reports this as an error.
            if (obj == null) { return null; }
            // This is null if LoadContent has not run yet; LoadContent assigns the batch again
            // later.
            obj.SpriteBatch = m_SpriteBatch;

            if (parent == null)
            {
                m_slObjectList.Add(name, obj);
                lock (m_DrawOrder)
                    m_DrawOrder.AddLast(name);
                // AddLast for drawing combined with AddFirst for updating puts the newest window
                // on top and first in line for input.
                m_UpdateOrder.AddFirst(name);
            }

            return obj;
        }

        //-------------------------- when we exit, we need to clear the lists ---
        public void OnExit(object sender, EventArgs e)
        {
            // Empties all three collections; the objects themselves are only dropped from them.
            m_slObjectList.Clear();
            m_DrawOrder.Clear();
            m_UpdateOrder.Clear();

            return;
        }
        //---------------------------------- bring a gui window to the front ---
        public void BringToTop(string window)
        {
            lock (m_DrawOrder)
            {
                // Moving the name to the end of the draw list paints it last, over the other
                // windows.
                m_DrawOrder.Remove(window);
                m_DrawOrder.AddLast(window);
            }

            m_UpdateOrder.Remove(window);
            // Putting it first in the update list lets it claim input before windows it now
            // covers.
            m_UpdateOrder.AddFirst(window);
            
        }

        //------------------------------------------------------ Show a window ---
        public bool ShowWindow(string window)
        {
            // Returns false for unknown names, including nested objects, which are never stored in
            // m_slObjectList.
            if (m_slObjectList.ContainsKey(window))
            {
                m_slObjectList[window].ShowWindow();
                BringToTop(window);

                return true;
            }

            return false;
        }

        //------------------------------------------------------- Hide window ---
        public bool HideWindow(string window)
        {
            if (m_slObjectList.ContainsKey(window))
            {
                // Hiding does not change the window's place in the draw or update order.
                m_slObjectList[window].HideWindow();

                return true;
            }

            return false;
        }

        //-------------------------------------------------- Find a window ---
        public FWGuiObject GetObject(string path)
        {
            //Search via structure (eg: mainMenu/newGame)
            if (path.Contains("/"))
            {
                // The path is split at the first slash. Example: "mainMenu/newGame/ok" gives the
                // parent "mainMenu" and the rest "newGame/ok", which is passed to that window's
                // own GetObject.
                int pos = path.IndexOf('/');
                string sWindow = path.Substring(pos + 1);
                string sParent = path.Substring(0, pos);

                return m_slObjectList.ContainsKey(sParent) ? m_slObjectList[sParent].GetObject(sWindow) : null;
            }

            //Search via single key
            if (m_slObjectList.ContainsKey(path))
            {
                return m_slObjectList[path];
            }

            return null;
        }

        //-------------------------------------------------------- Add window ---
        public void AddWindow(FWGuiWindow win, string name)
        {
            //Window with this name already exists
            if (m_slObjectList.ContainsKey(name)) { return; }
            
            // A duplicate name returns early above, so this Add cannot throw.
            m_slObjectList.Add(name, win);
            lock (m_DrawOrder)
                m_DrawOrder.AddLast(name);
            m_UpdateOrder.AddFirst(name);

            //OnLoad
            if (m_State >= ComponentState.Initialized) { win.Initialize(); }  //If initialised, then initialise the gui object
            // The window catches up to this component's stage. Example: when m_State is Ready, it
            // is both initialised and given the batch, and its graphics are loaded.
            if (m_State == ComponentState.Ready)                 //If ready, load the object
            {
                win.SpriteBatch = m_SpriteBatch;
                win.LoadGraphics();
            }
        }

        //--------------------------------------------------- Delete a window ---
        public void DelWindow(string name)
        {
            //No window with this name exists
            if (!m_slObjectList.ContainsKey(name)) { return; }

            // Only removes the window from the three collections; no unload call is made on the
            // window here.
            m_slObjectList.Remove(name);
            lock (m_DrawOrder)
            {
                m_DrawOrder.Remove(name);
                m_UpdateOrder.Remove(name);
            }
        }
    }

}
