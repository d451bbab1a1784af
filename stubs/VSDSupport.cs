// Stand-in for VSDSupport, the host program's effect library: shells by name, each of a type.
using System.Collections.Generic;

namespace VSDSupport
{
    public class Shell
    {
        public Shell(string name, int shellType)
        {
            this.Name = name;
            this.ShellType = shellType;
        }

        public string Name { get; private set; }

        public int ShellType { get; private set; }
    }

    public class ShellLibrary
    {
        private readonly Dictionary<string, Shell> shells = new Dictionary<string, Shell>();

        public void AddShell(Shell shell)
        {
            this.shells[shell.Name] = shell;
        }

        // The shell of that name, or null.
        public Shell GetShell(string name)
        {
            Shell shell;
            this.shells.TryGetValue(name, out shell);
            return shell;
        }
    }

    public class EffectLibrary
    {
        public EffectLibrary()
        {
            this.ShellLibrary = new ShellLibrary();
        }

        public ShellLibrary ShellLibrary { get; private set; }
    }
}
