// Stand-in for the maker's assembly Zephir.Security: the licence check. No licence can be had here, so it always refuses.
namespace Zephir.Security.Basis
{
    public enum LizenzTyp { EcoDMSJahr }
}

namespace Zephir.Security
{
    public static class Lizenzen
    {
        /// <summary>
        /// Die Zahl der Lizenzen dieses Typs: hier immer 0.
        /// </summary>
        public static int GetLicenseCount(Basis.LizenzTyp Typ) => 0;
    }
}
