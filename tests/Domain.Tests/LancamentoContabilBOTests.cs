/*
 * Checks that Valida throws when debits and credits differ, here by 0.01.
 */
using Domain.ContabilidadeGerencial;
using System;
using Xunit;

namespace Domain.Tests
{
    public class LancamentoContabilBOTests
    {
        [Fact]
        public void ValidaRecusaDebitosDiferentesDosCreditos()
        {
            var lancamento = new LancamentoContabilBO();
            lancamento.AdicionaPartida(new LancamentoContabilBO.Partida { IdContaContabil = 1101, ValorCredito = 10m });
            lancamento.AdicionaPartida(new LancamentoContabilBO.Partida { IdContaContabil = 1102, ValorDebito = 9.99m });

            Assert.Throws<Exception>(lancamento.Valida);
        }
    }
}
