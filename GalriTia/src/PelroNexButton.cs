/*
 * Toolbar button that opens the extension's main dockable window, refuses to run on host versions
 * before 10.0 SP1, and disables itself once the extension reports a startup exception.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.AddIns;
using GalriTia;

namespace GalriTia
{

    public class PelroNexButton : ESRI.ArcGIS.Desktop.AddIns.Button
    {

        private static int desktop10SP1 = 2800;

        protected override void OnClick()
        {
            var version = new Version(Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion);
            // A file version of 10.0.0.2414 has Revision 2414, below 2800, and is refused; any
            // 11.x passes because every clause is false.
            if (version.Major < 10 || (version.Major == 10 && version.Minor < 0) || (version.Major == 10 && version.Minor == 0 && version.Revision < desktop10SP1))
            {
                MessageBox.Show("This AddIn requires ArcMap 10.0 SP1 or later");
                return;
            }

            AddIn.FromID<RalteniaExtension>(ThisAddIn.IDs.RalteniaExtension).OnPelroNexButtonClicked();
        }

        protected override void OnUpdate()
        {
            var ext = AddIn.FromID<RalteniaExtension>(ThisAddIn.IDs.RalteniaExtension);
            Enabled = ArcMap.Application != null && !ext.ExceptionDetected;
        }
    }
}
