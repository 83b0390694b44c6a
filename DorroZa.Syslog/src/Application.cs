/*
 * Identifies the program that logged a message, rendered as "name[pid]" when a process id is known
 * and as the bare name otherwise.
 */
namespace DorroZa.Syslog
{
    public class Application
    {
        public Application (string name, int? pid)
        {
            Name = name;
            Pid = pid;
        }

        public string Name { get; }
        public int? Pid { get; }

        public override string ToString ()
        {
            if (Pid.HasValue) {
                return string.Format ("{0}[{1}]", Name, Pid);
            } else {
                return Name;
            }
        }
    }
}
