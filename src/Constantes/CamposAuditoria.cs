/*
 * Holds string constants for the CFOP fields. Each constant's value is identical to its own member
 * name, so it matches the corresponding property name exactly.
 */
namespace Constantes
{
    public class CamposAuditoria
    {
        public static class Cfop
        {
            public const string Nome = "Nome";
            public const string ForaDoEstado = "ForaDoEstado";
            public const string UtilizavelEmNFSe = "UtilizavelEmNFSe";
            public const string UtilizavelEmCTe = "UtilizavelEmCTe";
            public const string CreditoIcms = "CreditoIcms";
            public const string CreditoIcmsST = "CreditoIcmsST";
            public const string CreditoIpi = "CreditoIpi";
            public const string Natureza = "Natureza";
        }
    }
}
