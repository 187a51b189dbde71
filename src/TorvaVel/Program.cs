/*
 * Starts the game program: it turns on debug logging, requires the protector module to initialise,
 * then reads the first command-line switch to choose between running the game at once, doing
 * nothing, or opening the main configuration form. Choices made in that form come back through
 * static flags on ZenlaNix.ConfigComm, which Main reads after the form closes to run the game,
 * launch the update installer or exit. RunGame creates, runs and disposes the game, turning any
 * exception into a log entry and a message box, while Main wraps the whole sequence in its own
 * handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using CYNORIA;

namespace TorvaVel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string temp = FWSettings.Path;

            FWDebug.Start(2);
            FWDebug.Info( "Starting." );

            // If the protector module fails to initialise the program stops here, before visual
            // styles or any argument handling.
            if (!NetStubs.IntelliProtector.Init())
            {
                MessageBox.Show( "Cannot load protector module" );
                return;
            }

            try
            {
                FWDebug.Info( "Enable visual styles." );
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                bool showMainForm = true;

                if (args.Length > 0)
                {
                    FWDebug.Info("Parse command line.");
                    
                    // Normalises the switch to exactly two characters, so trailing text is
                    // ignored: "/S:1234" becomes "/s", while a one-character argument such as "x"
                    // becomes "x " and falls to the default case.
                    string arg = args[0].ToLower().Trim().PadRight( 2 ).Substring( 0, 2 );

                    // /c and /p only suppress the form and do nothing else; /g behaves like no
                    // argument at all and lets the form open.
                    switch( arg )
                    {
                        // Config
                        case "/c":
                        // Preview
                        case "/p":
                            showMainForm = false;
                            break;

                        case "/g":
                            break;

                        //Actually a screen saver
                        case "/s":
                            // Set before RunGame so the flag is already in place when the game is
                            // constructed and run.
                            ZenlaNix.ConfigComm.ScreenSaver = true;
                            RunGame();
                            showMainForm = false;
                            break;

                        // Quick Run
                        case "/q":
                            {
                                FWDebug.Info("-- Quick Run.");
                                
                                ZenlaNix.ConfigComm.QuickRun = true;
                                
                                RunGame();

                                // After a quick run the form opens only when FailedQuickRun was
                                // set during the run.
                                showMainForm = ZenlaNix.ConfigComm.FailedQuickRun;
                            }
                            break;

                        default:
                            // An unknown switch only warns; showMainForm stays true, so the form
                            // still opens afterwards.
                            MessageBox.Show( "Invalid command line argument :" + arg, "Invalid Command Line Argument", MessageBoxButtons.OK, MessageBoxIcon.Error );
                            break;
                    }
                }

                if (showMainForm)
                {
                    FWDebug.Info( "Open the main form." );
                    // Blocks until the form closes; the ConfigComm flags read below decide what
                    // happens next.
                    Application.Run( new ZenlaNix.MainForm() );

                    // Run is checked first, so it wins over Quit and InstallUpdate when more than
                    // one is set.
                    if (ZenlaNix.ConfigComm.Run)
                    {
                        FWDebug.Info( "Run the game." );

                        RunGame();
                    }
                    else if (!ZenlaNix.ConfigComm.Quit)
                    {
                        if (ZenlaNix.ConfigComm.InstallUpdate)
                        {
                            Process.Start(GameConfig.MyGamesDir + "/Install.exe");
                        }
                        else
                        {
                            // With none of Run, Quit or InstallUpdate set, Main returns early and
                            // the "Exiting." entry is not logged.
                            return;
                        }
                    }
                }

                FWDebug.Info( "Exiting." );
            }
            catch (FileNotFoundException e)
            {
                FWDebug.Info( "File not found error." );

                //Do not show a full error message, this will crash the game if the usr does not have permissons
                MessageBox.Show(e.Message );

                // Logs the exception object, its full text and the missing file name, so the log
                // keeps the detail the message box leaves out.
                FWDebug.Error( e );
                FWDebug.Error( e.ToString() );
                FWDebug.Error( "Missing file [" + e.FileName + "]." );

            }
            catch (Exception e)
            {
                FWDebug.Info( "There was an error." );
                MessageBox.Show( e.Message );
                FWDebug.Error( e );
                FWDebug.Error( e.ToString() );
            }
        }

        static void RunGame()
        {
            try
            {
                // The using block disposes the game when Run returns or throws; exceptions from
                // the constructor or from disposal skip the inner handlers and reach the outer
                // catch.
                using (GameTorvaVel game = new GameTorvaVel())
                {
                    try
                    {
                        // Failures during Run are split by type so a missing graphics device gets
                        // its own hardware message; the specific catches must stay ahead of the
                        // general one.
                        game.Run();
                    }
                    catch (NoSuitableGraphicsDeviceException err)
                    {
                        FWDebug.Error( err );
                        MessageBox.Show(
                            "We were unable to find a compatible video card. You will need a graphics card that supports Shader Model 1.1 or greater and DirectX 9.0c. Please make sure your video drivers are up to date.",
                            err.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (ObjectDisposedException err)
                    {
                        FWDebug.Error( err );
                        MessageBox.Show(err.Message, err.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    catch( Exception err )
                    {
                        FWDebug.Error( err );
                        MessageBox.Show( err.Message, err.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand );
                    }
                }
            }
            catch (Exception err)
            {
                FWDebug.Error(err);
                MessageBox.Show(err.Message, "An error has occured.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
