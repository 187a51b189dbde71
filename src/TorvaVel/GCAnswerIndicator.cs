/*
 * Draws one answer marker that is either empty or full. Its XML element gives it either a pair of
 * static textures or one animated texture with a full and an empty animation. Setting Full changes
 * the state, plays a sound and can fire a particle emitter, either at once or after a delay that
 * Update counts down. Update also bobs the marker up and down on a sine wave, and moves and fades
 * a floating points label started by ShowPoints. Draw uses the public m_SpriteBatch field, which
 * the caller must assign because the constructor never sets it.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TorvaVel
{
    public class GCAnswerIndicator : DrawableGameComponent
    {
        /// <summary>
        /// Length in seconds of the final fade of the points label. The alpha falls from 1 to 0
        /// over this time.
        /// </summary>
        protected const float FADETIME = 1.0f;

        /*
         * Non-Animated Wariables
         */
        protected CYNORIA.FWTextures.FWTexture m_tEmpty;
        /// <summary>
        /// When no "fullImg" is given, this refers to the same texture object as m_tEmpty.
        /// </summary>
        protected CYNORIA.FWTextures.FWTexture m_tFull;

        /*
         * Animated Variables
         */
        protected bool m_bUseAnimations = false;
        protected string m_sFullAnim;
        protected string m_sEmptyAnim;
        /// <summary>
        /// Seconds left in a full/empty transition animation. When it drops below zero, Update
        /// flips m_bFull and plays the sound.
        /// </summary>
        protected float m_fAnimationTime = 0;

        /*
         * Positional Wariables.
         */
        public Vector2 m_v2Position = Vector2.Zero;
        /// <summary>
        /// Position actually drawn: m_v2Position with the bounce offset added to Y.
        /// </summary>
        protected Vector2 m_v2ActualPos = Vector2.Zero;
        /// <summary>
        /// The points label starts at m_v2Position and drifts by m_v2Velocity each second.
        /// </summary>
        protected Vector2 m_v2PointsPosition = Vector2.Zero;
        protected Vector2 m_v2Velocity = Vector2.Zero;

        /*
         * Bounce Wariables
         */
        protected float m_fBounce = 0;

        /*
         * Color Wariables
         */
        protected Color m_cEmpty = Color.Gray;
        protected Color m_cFull = Color.White;

        /*
         * Scale Var
         */
        protected float m_fScale = 1.0f;

        public SpriteBatch m_SpriteBatch;

        /*
         * Particle Emitter
         */
        protected CYNORIA.FWParticleEmitter m_Emmitter;
        /// <summary>
        /// Delay before the emitter fires, read from "emmitterTime". Zero or less means it fires at
        /// once.
        /// </summary>
        protected float m_fEmmitterTime = 0.0f;
        /// <summary>
        /// Running countdown for the delayed emitter. HandleEmmitter arms it and Update fires the
        /// emitter when it reaches zero.
        /// </summary>
        protected float _fEmmitterTime = 0.0f;

        /*
         * Audio Variable
         */
        protected GCSound m_Sound;
        public float SoundTime
        {
            // Passes through to the sound. m_Sound is always created in the constructor.
            get { return m_Sound.Time; }
        }

        /*
         * Points Scored Variables
         */
        protected CYNORIA.FWText.FWFont m_fwFont;
        protected string m_sPoints;
        /// <summary>
        /// Seconds the points label stays visible. ShowPoints sets it to 3, and nothing is drawn
        /// once it reaches zero.
        /// </summary>
        protected float m_fPointsTime = 0;
        /// <summary>
        /// Text scale of the points label. Update clamps it to zero or more.
        /// </summary>
        protected float m_fPointsScale = 0;
        protected Color m_cPointsColor;


        /*
         * Input Variables
         */
        protected bool m_bDefault = false;
        /// <summary>
        /// Current state, which starts equal to m_bDefault. In both modes, sound and emitter mark
        /// only a change away from the default state.
        /// </summary>
        protected bool m_bFull = false;
        public bool Full
        {
            get { return m_bFull; }
            set
            {
                // Animated mode: leaving the default state starts the animation, but m_bFull flips
                // only when Update's timer runs out. Returning to the default state flips it at
                // once and stays silent.
                if (m_bUseAnimations == true)
                {
                    if (m_bFull != value)
                    {
                        if(m_bFull == false)
                        {
                            // Empty going to full while full is the default: this is a return to
                            // default, so the state changes now with no sound or emitter.
                            if (m_bDefault)
                            {
                                m_bFull = value;
                                m_tEmpty.SetAnimation(m_sFullAnim);
                            }
                            else
                            {
                                m_tEmpty.SetAnimation(m_sFullAnim);
                                // The state is kept until the animation ends. Until then Full
                                // still reads false, so setting true again restarts the animation
                                // and the timer.
                                m_fAnimationTime = m_tEmpty.AnimationTime(m_sFullAnim);
                                HandleEmmitter();
                            }
                        }
                        else
                        {
                            // Full going to empty while empty is the default: this is also a
                            // return to default, so the change is immediate and silent.
                            if (!m_bDefault)
                            {
                                m_bFull = value;
                                m_tEmpty.SetAnimation(m_sEmptyAnim);
                            }
                            else
                            {
                                m_tEmpty.SetAnimation(m_sEmptyAnim);
                                m_fAnimationTime = m_tEmpty.AnimationTime(m_sEmptyAnim);
                                HandleEmmitter();
                            }
                        }
                    }
                }
                else
                {
                    // Static mode: the change takes effect at once. Example: with default false,
                    // setting true plays the sound and fires the emitter, and setting false
                    // afterwards does neither.
                    if (m_bFull != value)
                    {
                        m_bFull = value;
                        if (m_bFull != m_bDefault)
                        {
                            m_Sound.Play();
                            HandleEmmitter();
                        }
                    }
                }
            }
        }

        public GCAnswerIndicator(Game game, System.Xml.XmlElement xml, int iNumber)
            :base(game)
        {
            // One of "emptyImg" or "animImg" is required. If both are present, "emptyImg" wins and
            // animations stay off.
            if (xml.HasAttribute("emptyImg"))
            {
                m_tEmpty = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute("emptyImg"));

                if (xml.HasAttribute("fullImg"))
                {
                    m_tFull = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute("fullImg"));
                }
                else
                {
                    m_tFull = m_tEmpty;
                }
            }
            else if (xml.HasAttribute("animImg"))
            {
                // In animated mode only m_tEmpty is loaded. Both states play their animations on
                // that one texture.
                m_bUseAnimations = true;
                m_tEmpty = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute("animImg"));

                if (xml.HasAttribute("fullAnim"))
                {
                    m_sFullAnim = xml.GetAttribute("fullAnim");
                }
                else
                {
                    m_sFullAnim = "deafult";
                }

                if (xml.HasAttribute("emptyAnim"))
                {
                    m_sEmptyAnim = xml.GetAttribute("emptyAnim");
                }
                else
                {
                    m_sEmptyAnim = "deafult";
                }
            }
            else
            {
                // The missing-attribute error is logged before it is thrown.
                Exception e = new Exception("Missing \"emptyImg\" or \"animImg\" attribute.");
                CYNORIA.FWDebug.Error(e);
                throw e;
            }

            if (xml.HasAttribute("scale"))
            {
                // InvariantCulture makes "1.5" parse the same way under any system locale.
                m_fScale = (float)Convert.ToDouble(xml.GetAttribute("scale"), CultureInfo.InvariantCulture);
            }

            if (xml.HasAttribute("startPos"))
            {
                // "startPos" holds two parameters, taken as X and Y. The same FWVarType is reused
                // to convert the second one.
                CYNORIA.FWVarType fwv = new CYNORIA.FWVarType(CYNORIA.FWHelper.ParameterFromString(1, xml.GetAttribute("startPos")));
                m_v2Position.X = fwv.GetFloat;
                fwv.Set(CYNORIA.FWHelper.ParameterFromString(2, xml.GetAttribute("startPos")));
                m_v2Position.Y = fwv.GetFloat;
            }

            if (xml.HasAttribute("nextPos"))
            {
                CYNORIA.FWVarType fwv = new CYNORIA.FWVarType(CYNORIA.FWHelper.ParameterFromString(1, xml.GetAttribute("nextPos")));
                CYNORIA.FWVarType fwv1 = new CYNORIA.FWVarType(CYNORIA.FWHelper.ParameterFromString(2, xml.GetAttribute("nextPos")));
                // The "nextPos" step is multiplied by iNumber. For example, startPos 100,50 with
                // nextPos 40,0 and iNumber 3 gives a position of 220,50.
                m_v2Position.X += fwv.GetFloat * iNumber;
                m_v2Position.Y += fwv1.GetFloat * iNumber;
            }
            // The draw position starts without any bounce offset. Update adds the offset from the
            // first frame on.
            m_v2ActualPos = m_v2Position;

            if (xml.HasAttribute("emmitter"))
            {
                CYNORIA.IFWParticleSystem iemmitter = (CYNORIA.IFWParticleSystem)Game.Services.GetService(typeof(CYNORIA.IFWParticleSystem));
                // The emitter is looked up by name in the particle system registered as a game
                // service.
                m_Emmitter = iemmitter.GetEmitter(xml.GetAttribute("emmitter"));
            }

            if(xml.HasAttribute("emmitterTime"))
            {
                m_fEmmitterTime = (float)Convert.ToDouble(xml.GetAttribute("emmitterTime"), CultureInfo.InvariantCulture);
            }

            if (xml.HasAttribute("default"))
            {
                // Any value other than "0" means full. m_bFull starts equal to the default, so
                // loading triggers no sound or emitter.
                m_bDefault = (xml.GetAttribute("default") == "0") ? false : true;
                m_bFull = m_bDefault;
            }

            // Chooses the starting animation to match the starting state without going through the
            // Full setter.
            if (m_bUseAnimations == true)
            {
                if (m_bFull)
                {
                    m_tEmpty.SetAnimation(m_sFullAnim);
                }
                else
                {
                    m_tEmpty.SetAnimation(m_sEmptyAnim);
                }
            }

            m_Sound = new GCSound(Game, xml.GetAttribute("sound"));

            // The optional child elements "emptyColor" and "fullColor" override the default gray
            // and white tints.
            System.Xml.XmlElement color = (System.Xml.XmlElement)xml.SelectSingleNode("emptyColor");
            if (color != null)
            {
                m_cEmpty = CYNORIA.FWHelper.ColorFromXml(color);
            }
            color = (System.Xml.XmlElement)xml.SelectSingleNode("fullColor");
            if (color != null)
            {
                m_cFull = CYNORIA.FWHelper.ColorFromXml(color);
            }

            // A random start phase keeps markers from bobbing in step. Sin accepts values above
            // 2π, and Update lowers the value by 2π per frame until it falls below 2π.
            m_fBounce = CYNORIA.FWHelper.FloatRandom(0, 360);
        }

        public void ShowPoints(CYNORIA.FWText.FWFont fwFont, Vector2 v2Velocity, float fScale, Color cColor, string sPoints)
        {
            // The label lasts 3 seconds, and the last FADETIME of them fade out. It starts from
            // the base position without the bounce offset.
            m_fPointsTime = 3;
            m_v2PointsPosition = m_v2Position;
            m_fwFont = fwFont;
            m_v2Velocity = v2Velocity;
            m_sPoints = sPoints;
            m_fPointsScale = fScale;
            m_cPointsColor = cColor;
        }

        /// <summary>
        /// Does nothing without an emitter. With a configured delay it only arms the countdown, and
        /// Update later places and enables the emitter.
        /// </summary>
        protected void HandleEmmitter()
        {
            if (m_Emmitter != null)
            {
                if (m_fEmmitterTime > 0)
                {
                    _fEmmitterTime = m_fEmmitterTime;
                }
                else
                {
                    m_Emmitter.SetPosition(m_v2Position.X, m_v2Position.Y);
                    m_Emmitter.Enable(); 
                }
            }
        }

        /// <summary>
        /// When m_tFull refers to the same object as m_tEmpty, that one texture object is reached
        /// by both Dispose calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_tEmpty != null)
                {
                    m_tEmpty.Dispose();
                }
                if (m_tFull != null)
                {
                    m_tFull.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // Counts down a pending transition started by the Full setter. The flip and the sound
            // happen on the first frame the time goes negative.
            if (m_fAnimationTime > 0)
            {
                m_fAnimationTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fAnimationTime < 0)
                {
                    m_bFull = !m_bFull;
                    m_fAnimationTime = 0;
                    m_Sound.Play();
                }
            }

            // When the delayed emitter fires, it uses the position at that moment.
            if (_fEmmitterTime > 0)
            {
                _fEmmitterTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_fEmmitterTime <= 0)
                {
                    _fEmmitterTime = 0.0f;

                    m_Emmitter.SetPosition(m_v2Position.X, m_v2Position.Y);
                    m_Emmitter.Enable();
                }
            }

            // The phase advances 6 radians per second, so one bob takes about 1.05 s. The height
            // varies by ±2 pixels.
            m_fBounce += (float)gameTime.ElapsedGameTime.TotalSeconds * 6.0f;
            if (m_fBounce >= MathHelper.TwoPi)
            {
                m_fBounce -= MathHelper.TwoPi;
            }
            m_v2ActualPos.Y = m_v2Position.Y + (float)Math.Sin(m_fBounce) * 2.0f;

            if (m_fPointsTime > 0)
            {
                m_fPointsTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fPointsScale < 0)
                {
                    m_fPointsScale = 0;
                }
                m_v2PointsPosition += m_v2Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Only the alpha changes; RGB is kept. With FADETIME 1 and 0.25 s left, the alpha
                // is 0.25.
                if (m_fPointsTime < FADETIME)
                {
                    Vector4 cFade = m_cPointsColor.ToVector4();
                    cFade.W = m_fPointsTime / FADETIME;
                    m_cPointsColor = new Color(cFade);
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // In animated mode, m_tEmpty's current animation frame is drawn with the full or empty
            // tint. In static mode, the texture itself is chosen by state. All sprites are
            // centered on m_v2ActualPos.
            if (m_bUseAnimations)
            {
                if (m_bFull)
                {
                    m_SpriteBatch.Draw(m_tEmpty.Texture, m_v2ActualPos, m_tEmpty.SourceRect, m_cFull, 0, m_tEmpty.Center, m_fScale, SpriteEffects.None, 0.0f);
                }
                else
                {
                    m_SpriteBatch.Draw(m_tEmpty.Texture, m_v2ActualPos, m_tEmpty.SourceRect, m_cEmpty, 0, m_tEmpty.Center, m_fScale, SpriteEffects.None, 0.0f);
                }
            }
            else
            {
                if (m_bFull)
                {
                    m_SpriteBatch.Draw(m_tFull.Texture, m_v2ActualPos, m_tFull.SourceRect, m_cFull, 0, m_tFull.Center, m_fScale, SpriteEffects.None, 0.0f);
                }
                else
                {
                    m_SpriteBatch.Draw(m_tEmpty.Texture, m_v2ActualPos, m_tEmpty.SourceRect, m_cEmpty, 0, m_tEmpty.Center, m_fScale, SpriteEffects.None, 0.0f);
                }
            }

            // The points label is drawn on top of the marker while its timer runs.
            if (m_fPointsTime > 0)
            {
                m_fwFont.DrawText(m_SpriteBatch, m_sPoints, m_v2PointsPosition, m_cPointsColor, m_fPointsScale);
            }

            base.Draw(gameTime);
        }
    }
}
