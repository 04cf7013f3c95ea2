/*
 * Tests a BeneficiamentoBO that takes one raw material out of stock and puts several products in.
 * It checks the stock cards and the ledger entry that result. One helper builds the object from a
 * DTO with Id 42. A second helper loads one card per stock key with opening balances and dated
 * movements. AtualizaEstoques runs before Contabiliza, because the entry's values come from the
 * valuation done there.
 */
using DataTransfer.DTO;
using Domain.Estoques;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Domain.Tests
{
    public class BeneficiamentoBOTests
    {
        /// <summary>
        /// Two products share item 4 and lot SB-01, and the residue has a null lot; their
        /// quantities add up to 140.
        /// </summary>
        static BeneficiamentoBO Beneficiamento(decimal quantidadeDeMateriaPrima)
        {
            var dto = new BeneficiamentoDTO { Data = Cenario.Data, MateriaPrima = Cenario.Estoque<EstoqueDTO>(1, 1, "S-01", quantidadeDeMateriaPrima) };
            dto.Produtos.Add(Cenario.Estoque<BeneficiamentoDTO.ProdutoDTO>(4, 1, "SB-01", 61.7m));
            dto.Produtos.Add(Cenario.Estoque<BeneficiamentoDTO.ProdutoDTO>(4, 1, "SB-01", 67.8m));
            dto.Produtos.Add(Cenario.Estoque<BeneficiamentoDTO.ProdutoDTO>(5, 1, null, 10.5m));

            var beneficiamento = new BeneficiamentoBO();
            beneficiamento.Atualiza(dto);
            beneficiamento.Repositorio = Cenario.NovoRepositorio();
            beneficiamento.Id = 42;
            return beneficiamento;
        }

        /// <summary>
        /// Cards are read by position, so this relies on ChavesDeEstoque listing the raw material
        /// first and SB-01 second. Card 1's sales are dated after the step, so their stored values
        /// get recomputed.
        /// </summary>
        static List<FichaDeEstoqueBO> Fichas(BeneficiamentoBO beneficiamento)
        {
            var fichas = beneficiamento.ChavesDeEstoque
                .Select(c => new FichaDeEstoqueBO { IdItemDeEstoque = c.IdItemDeEstoque, IdLocalDeArmazenagem = c.IdLocalDeArmazenagem, NumeroDoLote = c.NumeroDoLote, Repositorio = beneficiamento.Repositorio })
                .ToList();
            fichas[0].QuantidadeInicial = 300;
            fichas[0].ValorInicial = 1000;
            fichas[0].Itens.Add(new FichaDeEstoqueBO.Item { Id = 1, Natureza = "ENTRADA", Origem = "Compra", IdOrigem = 3, DataReferencia = Cenario.Data, QuantidadeMovimento = 100, ValorMovimento = 351 });
            fichas[1].QuantidadeInicial = 100;
            fichas[1].ValorInicial = 305;
            fichas[1].Itens.Add(new FichaDeEstoqueBO.Item { Id = 2, Natureza = "SAIDA", Origem = "Venda", IdOrigem = 9, DataReferencia = Cenario.Data.AddDays(1), QuantidadeMovimento = 100, ValorMovimento = 300 });
            fichas[1].Itens.Add(new FichaDeEstoqueBO.Item { Id = 3, Natureza = "SAIDA", Origem = "Venda", IdOrigem = 10, DataReferencia = Cenario.Data.AddDays(2), QuantidadeMovimento = 129.5m, ValorMovimento = 0 });
            return fichas;
        }

        [Fact]
        public void AtualizaAsFichasDaMateriaPrimaEDosProdutos()
        {
            var beneficiamento = Beneficiamento(140);
            var fichas = Fichas(beneficiamento);

            // The two SB-01 lines collapse into one key, so four stock lines give three cards.
            Assert.Equal(new[] { (1, 1, "S-01"), (4, 1, "SB-01"), (5, 1, null) }, fichas.Select(f => (f.IdItemDeEstoque, f.IdLocalDeArmazenagem, f.NumeroDoLote)));

            var eventos = beneficiamento.AtualizaEstoques(fichas);

            // Card 0 holds (300 + 100) worth (1000 + 351), an average of 3.3775, so 140 cost
            // 472.85. The same-day purchase counts.
            var baixa = fichas[0].Itens.Single(i => i.Origem == "Beneficiamento");
            Assert.Equal(("SAIDA", 42, 140m, 472.85m), (baixa.Natureza, baixa.IdOrigem, baixa.QuantidadeMovimento, baixa.ValorMovimento));
            Assert.Equal(472.85m, beneficiamento.ValorDaMateriaPrima);
            // Shares follow quantity: 61.7/140 gives 208.39 and 67.8/140 gives 228.99. The
            // residue's plain share would be 35.46, but 35.47 makes the three sum to 472.85.
            Assert.Equal(new[] { 208.39m, 228.99m, 35.47m }, beneficiamento.Produtos.Select(p => p.Valor));
            Assert.Equal(new[] { 208.39m, 228.99m }, fichas[1].Itens.Where(i => i.Natureza == "ENTRADA").Select(i => i.ValorMovimento));
            // Before the first sale card 1 holds 229.5 worth 742.38, so 100 cost 323.48, and the
            // last 129.5 take the remaining 418.90.
            Assert.Equal(new[] { 323.48m, 418.90m }, fichas[1].Itens.Where(i => i.Origem == "Venda").Select(i => i.ValorMovimento));
            Assert.Equal(new[] { ("Venda", 9), ("Venda", 10) }, eventos.Select(e => (e.Origem, e.IdOrigem)));
        }

        [Fact]
        public void RecusaBaixaMaiorQueOSaldoDaFicha()
        {
            var beneficiamento = Beneficiamento(500);

            // Card 0 holds only 400, so taking 500 fails. The message names the item from the
            // repository and the date.
            var erro = Assert.Throws<Exception>(() => beneficiamento.AtualizaEstoques(Fichas(beneficiamento)));

            Assert.Contains($"Saldo insuficiente de SOJA em {Cenario.Data:dd/MM/yyyy}", erro.Message);
        }

        [Fact]
        public void ContabilizaCreditandoAMateriaPrimaEDebitandoOsProdutos()
        {
            var beneficiamento = Beneficiamento(140);
            beneficiamento.AtualizaEstoques(Fichas(beneficiamento));

            var lancamento = beneficiamento.Contabiliza();

            // Year 2026 is the one whose range holds the scenario date, and company 1 is that of
            // location 1. Debits stay one per product, so account 1102 appears twice.
            Assert.Equal((472.85m, 2026, 1), (lancamento.Valor, lancamento.IdAnoAgricola, lancamento.IdEmpresa));
            Assert.Equal(new[] { (1101, 0m, 472.85m), (1102, 208.39m, 0m), (1102, 228.99m, 0m), (1104, 35.47m, 0m) },
                lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));
        }
    }
}
