/*
 * Module record built on the license fields; its copy constructor rebuilds the default maintenance
 * levels instead of copying the source's.
 */
namespace Bradeto.Common.LicenseManagement
{
	public class GarratroModulePoco : GarratroLicensePoco
	{
		public GarratroModulePoco(GarratroModulePoco p) : this(p.Id, p.Code, p.Desc, p.IsActive)
		{ }

		public GarratroModulePoco(int id, string code, string desc, bool isActive = true)
			: base(id, code, desc, isActive)
		{ }
	}
}
