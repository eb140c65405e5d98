using WelroRa.URIResource;

namespace Demo.Applet
{
    /// <summary>
    /// The applet assembly's global object: Load keeps the Root it was given.
    /// </summary>
    public class syviviaAppletGlobal : WelroRa.URIResource.syviviaAppletGlobal
    {
        public static string LoadedRoot = string.Empty;

        public override void Load()
        {
            LoadedRoot = Root;
        }
    }

    /// <summary>
    /// An applet that answers from its Form, Query and RequestFile.
    /// </summary>
    public class Echo : syviviaApplet
    {
        public void Hello_Post()
        {
            File("echo.bin", RequestFile.FileContent);
            Msg(string.Format("a={0} x={1} root={2}", Form["a"], Query["x"], syviviaAppletGlobal.LoadedRoot));
        }

        void Secret_Post()
        {
            Msg("secret");
        }

        public void Read_Post()
        {
            File(Query["f"]);
        }

        public override void Delete()
        {
            Msg("deleted");
        }
    }
}
