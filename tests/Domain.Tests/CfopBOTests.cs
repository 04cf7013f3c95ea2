/*
 * Checks that setting each of eight properties raises PropertyChanged with that property's name.
 * Assigning Nome its current value again raises nothing.
 */
using Domain.ContabilidadeGerencial;
using System.Collections.Generic;
using Xunit;

namespace Domain.Tests
{
    public class CfopBOTests
    {
        [Fact]
        public void CadaMudancaEhNotificadaPeloCampoDeAuditoria()
        {
            var cfop = new CfopBO();
            var campos = new List<string>();
            cfop.PropertyChanged += (_, e) => campos.Add(e.PropertyName);

            cfop.Nome = "VENDA";
            cfop.ForaDoEstado = true;
            cfop.UtilizavelEmNFSe = true;
            cfop.UtilizavelEmCTe = true;
            cfop.CreditoIcms = true;
            cfop.CreditoIcmsST = true;
            cfop.CreditoIpi = true;
            cfop.Natureza = "SAIDA";
            // Same value as before, so no ninth name is expected.
            cfop.Nome = "VENDA";

            Assert.Equal(new[] { "Nome", "ForaDoEstado", "UtilizavelEmNFSe", "UtilizavelEmCTe", "CreditoIcms", "CreditoIcmsST", "CreditoIpi", "Natureza" }, campos);
        }
    }
}
