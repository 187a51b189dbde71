// Stand-in for the XNA Framework 3.1 game host (Game, components, services, GameTime, GraphicsDeviceManager).
// A plain host: one Windows Forms window whose message loop runs the game loop. Only what src/ calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan ElapsedGameTime, ElapsedRealTime, TotalGameTime;
    }

    public class NoSuitableGraphicsDeviceException : Exception { }

    public class GameServiceContainer : IServiceProvider
    {
        Dictionary<Type, object> m_Services = new Dictionary<Type, object>();
        public void AddService(Type type, object provider) { lock (m_Services) m_Services.Add(type, provider); }
        public object GetService(Type type)
        {
            object o;
            lock (m_Services) m_Services.TryGetValue(type, out o);
            return o;
        }
    }

    public interface IGameComponent { void Initialize(); }

    public class GameComponentCollection
    {
        internal readonly List<IGameComponent> m_List = new List<IGameComponent>();
        internal Game m_Game;
        public void Add(IGameComponent item)
        {
            lock (m_List) m_List.Add(item);
            if (m_Game.m_bInitialized) item.Initialize();
        }
        public bool Remove(IGameComponent item) { lock (m_List) return m_List.Remove(item); }
        internal IGameComponent[] ToArray() { lock (m_List) return m_List.ToArray(); }
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { if (disposing) Game.Components.Remove(this); }
    }

    public class DrawableGameComponent : GameComponent
    {
        bool m_bLoaded;
        public bool Visible { get; set; }
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public DrawableGameComponent(Game game) : base(game) { Visible = true; }
        public override void Initialize()
        {
            base.Initialize();
            if (!m_bLoaded && GraphicsDevice != null) { m_bLoaded = true; LoadContent(); }
        }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_bLoaded) { m_bLoaded = false; UnloadContent(); }
            base.Dispose(disposing);
        }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; internal set; }
    }

    public class GraphicsDeviceInformation
    {
        public DeviceType DeviceType;
        public PresentationParameters PresentationParameters = new PresentationParameters();
    }

    public class GraphicsDeviceManager
    {
        readonly Game m_Game;
        public int PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 600;
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public GraphicsDevice GraphicsDevice { get; private set; }

        public GraphicsDeviceManager(Game game) { m_Game = game; game.m_Manager = this; }

        internal void CreateDevice()
        {
            GraphicsDeviceInformation info = new GraphicsDeviceInformation { DeviceType = DeviceType.Hardware };
            // Any DeviceType a handler sets is not used. At this point the presentation parameters
            // hold no back-buffer size, because Resize only sets it afterwards; XNA fills them in
            // from the preferred sizes before it raises the event.
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs { GraphicsDeviceInformation = info });
            GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
            ApplyChanges();
        }

        public void ApplyChanges()
        {
            GraphicsDevice.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
            m_Game.m_Form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public void ToggleFullScreen()
        {
            Form f = m_Game.m_Form;
            // This only switches the window between borderless maximized and normal, and the back
            // buffer keeps its size. XNA switches the device itself into full-screen mode.
            bool full = f.FormBorderStyle != FormBorderStyle.None;
            f.FormBorderStyle = full ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            f.WindowState = full ? FormWindowState.Maximized : FormWindowState.Normal;
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager m_Manager;
        internal GameForm m_Form;
        internal bool m_bInitialized;
        readonly Stopwatch m_Clock = new Stopwatch();
        TimeSpan m_LastTick, m_Accumulated;
        readonly GameTime m_Time = new GameTime();
        Timer m_Timer;

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public bool IsFixedTimeStep { get; set; }
        /// <summary>
        /// The target step is fixed here, while XNA lets a game set it through TargetElapsedTime.
        /// </summary>
        readonly TimeSpan m_TargetElapsedTime = TimeSpan.FromTicks(166667);   // XNA's 60 frames a second
        public bool IsMouseVisible { get; set; }
        public GraphicsDevice GraphicsDevice { get { return m_Manager == null ? null : m_Manager.GraphicsDevice; } }

        public event EventHandler Activated, Deactivated, Exiting;

        public Game()
        {
            Components = new GameComponentCollection { m_Game = this };
            Services = new GameServiceContainer();
            IsFixedTimeStep = true;
            m_Form = new GameForm(this);
        }

        public void Run()
        {
            m_Manager.CreateDevice();
            m_Form.Show();
            // IsMouseVisible is read only at this point, so setting it later does nothing, unlike
            // XNA, which shows or hides the cursor when it is set.
            if (!IsMouseVisible) Cursor.Hide();
            Initialize();
            m_bInitialized = true;
            m_Clock.Start();
            m_Timer = new Timer { Interval = 15 };
            m_Timer.Tick += delegate { Tick(); };
            m_Timer.Start();
            Application.Run(m_Form);
            m_Timer.Dispose();
        }

        // As in XNA, the game ends once the current frame is done.
        public void Exit() { m_Form.BeginInvoke(new Action(m_Form.Close)); }

        internal void Tick()
        {
            TimeSpan now = m_Clock.Elapsed, elapsed = now - m_LastTick;
            m_LastTick = now;
            m_Time.ElapsedRealTime = elapsed;
            if (IsFixedTimeStep)
            {
                // Catch-up steps have no limit, and there is no IsRunningSlowly flag. Draw runs
                // after every timer tick, even when no fixed step was due, where XNA skips the
                // draw instead.
                for (m_Accumulated += elapsed; m_Accumulated >= m_TargetElapsedTime && !m_Form.IsDisposed; m_Accumulated -= m_TargetElapsedTime)
                    Step(m_TargetElapsedTime);
            }
            else
                Step(elapsed);
            if (m_Form.IsDisposed) return;
            Draw(m_Time);
            m_Form.Present(GraphicsDevice);
        }

        void Step(TimeSpan elapsed)
        {
            m_Time.ElapsedGameTime = elapsed;
            m_Time.TotalGameTime += elapsed;
            Update(m_Time);
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent c in Components.ToArray()) c.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent c in Components.ToArray().OfType<GameComponent>().Where(c => c.Enabled).OrderBy(c => c.UpdateOrder))
                c.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent c in Components.ToArray().OfType<DrawableGameComponent>().Where(c => c.Visible).OrderBy(c => c.DrawOrder))
                c.Draw(gameTime);
        }

        protected virtual void OnActivated(object sender, EventArgs args) { if (Activated != null) Activated(this, args); }
        protected virtual void OnDeactivated(object sender, EventArgs args) { if (Deactivated != null) Deactivated(this, args); }
        protected virtual void OnExiting(object sender, EventArgs args) { if (Exiting != null) Exiting(this, args); }

        internal void RaiseActivated(bool active) { if (active) OnActivated(this, EventArgs.Empty); else OnDeactivated(this, EventArgs.Empty); }
        internal void RaiseExiting()
        {
            if (m_Timer != null) m_Timer.Stop();
            OnExiting(this, EventArgs.Empty);
        }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            foreach (IGameComponent c in Components.ToArray())
                if (c is IDisposable) ((IDisposable)c).Dispose();
            if (m_bInitialized) UnloadContent();
            m_Form.Dispose();
        }
    }
}
