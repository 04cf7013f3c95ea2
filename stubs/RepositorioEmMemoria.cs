// Stand-in for the host application's database-backed repository: the host hands its own
// IRepositorio to the BOs; this one keeps its records in lists, for the example and the tests.
using DataTransfer.DTO;
using Domain;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public class RepositorioEmMemoria : IRepositorio, IRepositorioDeItensDeEstoque, IRepositorioDeLocaisDeArmazenagem,
        IRepositorioDeAnosAgricolas, IRepositorioDeSaldosDeEstoque, IRepositorioDeUsuarios
    {
        public List<ItemDeEstoqueBO> Itens { get; } = new List<ItemDeEstoqueBO>();
        public List<LocalDeArmazenagemBO> Locais { get; } = new List<LocalDeArmazenagemBO>();
        public List<AnoAgricolaBO> Anos { get; } = new List<AnoAgricolaBO>();
        public List<MovimentoDeEstoqueBO> Movimentos { get; } = new List<MovimentoDeEstoqueBO>();
        public UsuarioBO UsuarioDaSessao { get; set; }

        public IRepositorioDeItensDeEstoque ItensDeEstoque => this;
        public IRepositorioDeLocaisDeArmazenagem LocaisDeArmazenagem => this;
        public IRepositorioDeAnosAgricolas AnosAgricolas => this;
        public IRepositorioDeSaldosDeEstoque SaldosDeEstoque => this;
        public IRepositorioDeUsuarios Usuarios => this;

        public ItemDeEstoqueBO Consulta(int id) => Itens.FirstOrDefault(i => i.Id == id);

        public LocalDeArmazenagemBO ConsultaLocal(int id) => Locais.FirstOrDefault(l => l.Id == id);

        public AnoAgricolaBO ConsultaAno(DateTime data) => Anos.FirstOrDefault(a => a.DataInicial <= data && data <= a.DataFinal);

        public UsuarioBO ConsultaUsuarioDaSessao() => UsuarioDaSessao;

        public IEnumerable<SaldoDeEstoqueBO> ListaSaldos(IEnumerable<LocalItemLoteDTO> grupos, DateTime data)
        {
            foreach (var grupo in grupos.Select(g => new { g.IdLocal, g.IdItem, g.NumeroDoLote }).Distinct())
            {
                var movimentos = Movimentos
                    .Where(m => m.IdLocal == grupo.IdLocal && m.IdItem == grupo.IdItem && m.NumeroDoLote == grupo.NumeroDoLote && m.DataReferencia <= data)
                    .ToList();
                var quantidade = movimentos.Sum(m => m.Natureza == "SAIDA" ? -m.Quantidade : m.Quantidade);
                var valor = movimentos.Sum(m => m.Natureza == "SAIDA" ? -m.Valor : m.Valor);

                yield return new SaldoDeEstoqueBO
                {
                    IdLocal = grupo.IdLocal,
                    IdItem = grupo.IdItem,
                    NumeroDoLote = grupo.NumeroDoLote,
                    Quantidade = quantidade,
                    Valor = valor,
                    CustoMedio = quantidade == 0 ? 0 : Decimal.Round(valor / quantidade, 4)
                };
            }
        }
    }
}
