namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.WM.CommonLib
{
}
