/*
 * Builds a button-list screen from a list of hashtables. Each entry's "label" becomes a button,
 * and pressing it runs the plugin helper command sets for that entry. The commands come from an
 * ArrayList under "commands", or else from numbered "command1", "command2"... keys. The
 * constructor's name serves as both screen name and description.
 */
using System;
using System.Collections;
using GBPVR.Public;
using GBPVRX2.UiSupport;
using System.Windows.Forms;

namespace GBPVRX2
{
    public class UiButtonListTask : BaseButtonListUiTask
    {
        private String name;
        private ArrayList buttonData;

        public UiButtonListTask(string name, ArrayList buttonData)
            : base()
        {
            this.name = name;
            this.buttonData = buttonData;
        }

        protected override string[] getButtonList()
        {
            ArrayList buttons = new ArrayList();
            // Every entry must be a Hashtable with a string "label"; entry order gives button
            // order from top to bottom.
            foreach (Hashtable htData in buttonData)
            {
                buttons.Add((string)htData["label"]);
            }

            return (string[])buttons.ToArray(typeof(string));
        }

        public override String getName()
        {
            return this.name;
        }

        public override String getDescription()
        {
            return this.name;
        }
        /// <summary>
        /// Called when the user hits enter on one of the buttons.
        /// </summary>
        /// <param name="command">The command represents the selected button.</param>
        protected override void handleCommand(string command)
        {
            // Every entry whose label matches runs, so duplicate labels run all their commands.
            foreach (Hashtable htData in buttonData)
            {
                if (((string)htData["label"]) == command)
                {
                    ArrayList commands;
                    if(htData.Contains("commands"))
                    {
                        commands = (ArrayList)htData["commands"];
                    }
                    else
                    {
                        commands = new ArrayList();
                        int i=1;
                        // Numbered keys are read until the first gap; e.g. command1, command2 and
                        // command4 run only the first two, because command3 is missing.
                        while (i > 0)
                        {
                            if (htData.Contains("command" + i))
                            {
                                commands.Add((string)htData["command" + i]);
                                i++;
                            }
                            else
                            {
                                i = -1;
                            }
                        }
                    }
                    foreach (String cmd in commands)
                    {
                        PluginHelperFactory.getPluginHelper().RunCommandSet(cmd);
                    }
                }
            }
        }
    }
}
