/*
 * Tests a FabricacaoBO that draws raw materials at the average cost of their balances and books
 * the product at their summed value. The helper seeds two purchases on the scenario date. It
 * builds 100 of a product at location 2 from 200 of item 1 and 3000 of item 2. Its parameters let
 * tests swap in an unknown product or a date outside every year.
 */
using DataTransfer.DTO;
using Domain.Estoques;
using System;
using System.Linq;
using Xunit;

namespace Domain.Tests
{
    public class FabricacaoBOTests
    {
        static FabricacaoBO Fabricacao(int idProduto = 3, DateTime? data = null)
        {
            var repositorio = Cenario.NovoRepositorio();
            repositorio.Movimentos.Add(new MovimentoDeEstoqueBO { IdItem = 1, IdLocal = 1, NumeroDoLote = "S-01", Natureza = "ENTRADA", Quantidade = 300, Valor = 1000, DataReferencia = Cenario.Data });
            repositorio.Movimentos.Add(new MovimentoDeEstoqueBO { IdItem = 2, IdLocal = 1, NumeroDoLote = "M-01", Natureza = "ENTRADA", Quantidade = 3000, Valor = 1000, DataReferencia = Cenario.Data });

            var dto = new FabricacaoDTO { Data = data ?? Cenario.Data, NumeroProducao = "P-1", Produto = Cenario.Estoque<EstoqueDTO>(idProduto, 2, "R-01", 100) };
            dto.MateriasPrimas.Add(Cenario.Estoque<FabricacaoDTO.MateriaPrimaDTO>(1, 1, "S-01", 200));
            dto.MateriasPrimas.Add(Cenario.Estoque<FabricacaoDTO.MateriaPrimaDTO>(2, 1, "M-01", 3000));

            var fabricacao = new FabricacaoBO();
            fabricacao.Atualiza(dto);
            fabricacao.Repositorio = repositorio;
            fabricacao.Id = 42;
            return fabricacao;
        }

        [Fact]
        public void CriaSaidasAoCustoMedioDoSaldoEEntradaDoProdutoPelaSoma()
        {
            var fabricacao = Fabricacao();

            var movimentos = fabricacao.CriaMovimentosDeEstoque();

            // Item 1 holds 300 worth 1000, average 3.3333, so 200 cost 666.66. For item 2, 3000 ×
            // 0.3333 would be 999.90, but all 3000 are taken, so the full 1000 is expected. The
            // product gets 1666.66, or 16.6666 per unit.
            Assert.Equal(new[] { ("SAIDA", 1, 200m, 3.3333m, 666.66m), ("SAIDA", 2, 3000m, 0.3333m, 1000m), ("ENTRADA", 3, 100m, 16.6666m, 1666.66m) },
                movimentos.Select(m => (m.Natureza, m.IdItem, m.Quantidade, m.CustoMedio, m.Valor)));
            // Origin and user come from the fabrication Id and the repository's session user.
            Assert.All(movimentos, m => Assert.Equal((42, 7), (m.IdOrigem, m.IdUsuario)));
            Assert.All(fabricacao.MateriasPrimas, m => Assert.Equal(42, m.IdFabricacao));
        }

        [Fact]
        public void ContabilizaCreditandoAsMateriasPrimasEDebitandoOProduto()
        {
            var fabricacao = Fabricacao();

            var lancamento = fabricacao.Contabiliza(fabricacao.CriaMovimentosDeEstoque());

            // Company 5 is that of the product's location 2, not that of the raw materials'
            // location 1.
            Assert.Equal((1666.66m, 2026, 5), (lancamento.Valor, lancamento.IdAnoAgricola, lancamento.IdEmpresa));
            Assert.Equal(new[] { (1101, 0m, 666.66m), (1103, 0m, 1000m), (1102, 1666.66m, 0m) },
                lancamento.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));
        }

        [Fact]
        public void RecusaProdutoNaoCadastradoEDataForaDosAnosAgricolas()
        {
            var semProduto = Fabricacao(idProduto: 99);
            Assert.Equal("Produto não cadastrado!", Assert.Throws<Exception>(() => semProduto.CriaMovimentosDeEstoque()).Message);

            var foraDoAno = Fabricacao(data: new DateTime(2020, 1, 1));
            // No registered year covers 1 January 2020, so the entry cannot find its year.
            Assert.Equal("Ano não cadastrado!", Assert.Throws<Exception>(() => foraDoAno.Contabiliza(foraDoAno.CriaMovimentosDeEstoque())).Message);
        }
    }
}
