namespace DemoApplet { public class syviviaAppletGlobal : WelroRa.URIResource.syviviaAppletGlobal { } }
