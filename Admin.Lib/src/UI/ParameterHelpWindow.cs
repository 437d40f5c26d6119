/*
 * Builds the read-only help text that the "help" command shows in a modal dialog. The constructor
 * writes a header block for the global command-line options. It then lists every entry of
 * CommandLoop.Commands, sorted by name case-insensitively, each with its description, a syntax
 * line and one description per parameter. AppendDesc wraps all prose to 80 columns including
 * indentation.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace RaldaRix.Admin.UI
{
  public partial class ParameterHelpWindow : System.Windows.Forms.Form
  {

    public ParameterHelpWindow()
      : base()
    {
      InitializeComponent();
      this.Icon = Properties.Resources.pu_blau;
			
      StringBuilder sb = new StringBuilder();

      #region header
      sb.AppendLine(new string('=', 80));
      // The title is 30 characters, so 39 - 15 = 24 spaces go on each side: 1 + 24 + 30 + 24 + 1 =
      // 80 columns, matching the '=' rules.
      sb.Append('=').Append(' ', (39 - "Befehle für den Administrator ".Length / 2)).Append("Befehle für den Administrator ").Append(' ', (39 - "Befehle für den Administrator ".Length / 2)).Append('=').AppendLine();
      sb.AppendLine(new string('=', 80));
      sb.AppendLine();

      sb.AppendLine("--expert, -e");
			AppendDesc(sb, "    ", "Führt die angegebenen Befehle im Expertenmodus aus. In diesem Modus gibt es erweiterte Einstellungsmöglichkeiten, die für spezielle Anwendungsfälle gedacht sind und nicht für den Standardfall.");
			sb.AppendLine();

      sb.AppendLine("--quiet, -q");
      AppendDesc(sb, "    ", "Übergeht die Nutzereingaben, die als weiterer Parameter angegeben werden müssen. Achtung, die Nutzerschnittstelle wird trotzdem angezeigt. Dies wird nicht bei jedem Befehl unterstützt.");
      sb.AppendLine();

      sb.AppendLine("--usebeta, -b");
			AppendDesc(sb, "    ", "Nutzt die Beta-Versionen aus dem Internet. Diese Option darf nicht für ein Produktivsystem gesetzt werden. Es wird keinerlei Verantwortung übernommen beiFehlern oder Datenverlusten.");
			sb.AppendLine();

			sb.AppendLine("--search {Pfad}");
			AppendDesc(sb, "    ", "Setzt einen zusätzlichen Suchpfad für die Ermittlung von Quellen in Form von Mix-Dateien. Nachfolgend können beliebig viele Verzeichnisse angegeben werden.");
			AppendDesc(sb, "    ", "Hinweis für Vista Nutzer: Bei Vista wird der Administrator mit erweiterten Rechten ausgeführt, d.h. das z.B. Netzwerklaufwerke in dem anderen Konto nicht so wie im normalen Konto gemapt sein müssen.");
			sb.AppendLine();

			sb.AppendLine("--logwindow");
			AppendDesc(sb, "    ", "Zeigt ein Fenster an in dem das aktuelle Log ausgegeben wird. Dieser Parameter dient für Entwicklungszwecke.");
			sb.AppendLine();

			sb.AppendLine("--command [Befehl] {Parameter}");
			AppendDesc(sb, "    ", "Führt einen Befehl im Administrator aus. Nachfolgend werden mögliche Befehle gelistet.");
			sb.AppendLine();
      #endregion


      #region commands
      // Sorting a new list leaves the order of CommandLoop.Commands untouched.
      List<CommandDef> commands = new List<CommandDef>(CommandLoop.Commands);
      commands.Sort(new CommandComparer());

      foreach (CommandDef c in commands)
      {
        // "-- " plus name, a space and 76 - length dashes gives 80 columns; "help" gets 72 dashes.
        sb.Append("-- ").Append(c.Name).Append(' ').Append('-', 76 - c.Name.Length).AppendLine();
        sb.AppendLine();
        AppendDesc(sb, "", c.Description);
        sb.AppendLine();

				if (c.Params.Length>0)
				{ // Parameterbeschreibung

					// Kommandosyntax
					sb.Append("  ").Append(c.Name).Append(' ');
					foreach (CommandParameterDef p in c.Params)
					{
						// Array parameters are tested first, so they show in braces even when
						// optional; for required a, optional b and array c the line reads "  name
						// a [b] {c} ".
						if (p.IsArray)
							sb.Append('{').Append(p.Name).Append('}').Append(' ');
						else
						{
							if (p.Optional)
								sb.Append('[').Append(p.Name).Append(']').Append(' ');
							else
								sb.Append(p.Name).Append(' ');
						}
					} // foreach Params
					sb.AppendLine().AppendLine();

					// Parameterbeschreibung
					foreach (CommandParameterDef p in c.Params)
					{
						sb.Append("  - ").Append(p.Name);
						if (p.Optional)
							sb.Append(" [optional]");
						// The type name comes from PropertyType, with "[]" added for array
						// parameters.
						sb.Append(' ').Append(p.PropertyType.Name);
						if (p.IsArray)
							sb.AppendLine("[]");
						else
							sb.AppendLine();
						AppendDesc(sb, "    ", p.Description);
						sb.AppendLine();
					} // foreach Params
				} // if Params
			} // foreach Commands

      #endregion

      txt.Text = sb.ToString();
      
    }

    class CommandComparer : IComparer<CommandDef>
    {
      public int Compare(CommandDef x, CommandDef y)
      {
        return String.Compare(x.Name, y.Name, true);
      }
    }

    /// <summary>
    /// Splits the text into paragraphs at newlines and breaks each one into lines of at most 80
    /// columns, counting the indent; with "    " the limit is 76 characters.
    /// </summary>
    private void AppendDesc(StringBuilder sb, string sIndent, string sDescription)
    {
      string[] s = sDescription.Replace(Environment.NewLine, "\n").Split('\n');
      int start, cut, pos;
      foreach (string pars in s)
      {
        start = 0;
        cut = 80 - sIndent.Length;
        while (pars.Length - start > cut)
        {
          pos = cut;
          // Searches back from the limit for a space; if the space is at 70, characters 0 to 69
          // are written and the next line starts at 71, dropping the space.
          while (pos > 0 && pars[start + pos] != ' ')
            pos--;
          // With no space in range the line is cut hard at the limit.
          if (pos == 0) pos = cut;
          sb.Append(sIndent).AppendLine(pars.Substring(start, pos));
          start += pos + 1;
        }
        sb.Append(sIndent).AppendLine(pars.Substring(start));
      } // foreach Split
    }

  }

  #region -- class ParameterHelpCommand -----------------------------------------

  [Command("help")]
  [Description("Zeigt alle derzeit Registrierten Befehle an. Es wird zuerst eine Kurzbeschreibung des Befehls gegeben, der danach die Parameterbeschreibung folgt.")]
  public class ParameterHelpCommand : Command
  {
    public override void Run()
    {
      // ShowDialog blocks until the window closes, then the dialog is disposed.
      using (ParameterHelpWindow dlg = new ParameterHelpWindow())
      {
        dlg.ShowDialog();
      }
    }
  }

  #endregion
} // namespace RaldaRix.Admin.UI
