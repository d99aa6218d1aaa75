namespace Bralerio.Shared.CommonLibrary.Exceptions
{
}
