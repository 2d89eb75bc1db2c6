// Stand-in for the Windows Installer COM interop types that ZalroNo.Publish.MsiUpdater uses to read an .msi's
// properties. Windows Installer is not on these machines and no COM class is registered for
// "WindowsInstaller.Installer", so only the interfaces are here and an .msi's version cannot be read; an
// installer of another kind has its version in the .txt file beside it.
namespace WindowsInstaller
{
    public interface Record
    {
        string this[int field] { get; set; }
    }

    public interface View
    {
        void Execute(Record parameters);

        Record Fetch();

        void Close();
    }

    public interface Database
    {
        View OpenView(string sql);
    }

    public interface Installer
    {
        Database OpenDatabase(string databasePath, object openMode);

        Record CreateRecord(int count);
    }
}
