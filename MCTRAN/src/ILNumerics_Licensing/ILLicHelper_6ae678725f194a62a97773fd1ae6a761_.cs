/*
 * Checks this type's license through LicenseManager.Validate on construction, so creating an
 * instance throws a LicenseException when no valid license is granted.
 */
namespace ILNumerics_Licensing
{
public class ILLicHelper_6ae678725f194a62a97773fd1ae6a761_
{
	public ILLicHelper_6ae678725f194a62a97773fd1ae6a761_()
	{ 
#pragma warning disable
		System.ComponentModel.LicenseManager.Validate(typeof(ILNumerics_Licensing.ILLicHelper_6ae678725f194a62a97773fd1ae6a761_), this); 
#pragma warning restore
	}
}
}
