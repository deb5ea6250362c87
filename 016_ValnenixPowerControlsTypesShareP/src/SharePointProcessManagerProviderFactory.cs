using System;


namespace Valnenix.PowerControls.Types.SharePoint
{
	public static class SharePointProcessManagerProviderFactory
	{
		/// <summary>Creates and returns the process provider for the given process type and SharePoint version.</summary>
		/// <param name="version">The process type and version.</param>
		public static IProcessProvider CreateSharePointProcessManagerProvider(Enumerations.ProcessTypeAndVersion version)
		{
			switch (version)
			{
				case Enumerations.ProcessTypeAndVersion.CopySharePoint2007:
					return new SharePointCopyManagerProvider();

				case Enumerations.ProcessTypeAndVersion.ExportSharePoint2007:
					return new ExportManager.SharePointExportManagerProvider();

				default:
					throw new ArgumentException("Only SharePoint2007 is supported.");
			}
		}
	}
}
