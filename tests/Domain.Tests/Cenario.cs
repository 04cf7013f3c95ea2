/*
 * Builds the shared test scenario: a fixed date, a fresh in-memory repository on each call so
 * tests share no state, and a factory for stock lines.
 */
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Stubs;
using System;

namespace Domain.Tests
{
    static class Cenario
    {
        /// <summary>
        /// Falls inside year 2026 (1 July 2026 to 30 June 2027), so postings on this date find a
        /// year.
        /// </summary>
        public static readonly DateTime Data = new DateTime(2026, 12, 10);

        public static RepositorioEmMemoria NovoRepositorio()
        {
            var kg = new UnidadeBO { Id = 1, Abreviatura = "KG" };
            // The fabrication tests expect this session user's Id 7 on every movement.
            var repositorio = new RepositorioEmMemoria { UsuarioDaSessao = new UsuarioBO { Id = 7 } };
            // Items 3 and 4 share ledger account 1102.
            foreach (var (id, nome, conta) in new[] { (1, "SOJA", 1101), (2, "MILHO", 1103), (3, "RAÇÃO", 1102), (4, "SOJA BENEFICIADA", 1102), (5, "RESÍDUO", 1104) })
                repositorio.Itens.Add(new ItemDeEstoqueBO { Id = id, Nome = nome, IdUnidade = kg.Id, Unidade = kg, GrupoDeEstoque = new GrupoDeEstoqueBO { IdContaContabil = conta } });
            // The tests expect ledger entries to carry the company of the location involved: 1
            // here, 5 for location 2.
            repositorio.Locais.Add(new LocalDeArmazenagemBO { Id = 1, Nome = "ARMAZÉM", IdEmpresa = 1 });
            repositorio.Locais.Add(new LocalDeArmazenagemBO { Id = 2, Nome = "FÁBRICA", IdEmpresa = 5 });
            repositorio.Anos.Add(new AnoAgricolaBO { Id = 2026, DataInicial = new DateTime(2026, 7, 1), DataFinal = new DateTime(2027, 6, 30) });
            return repositorio;
        }

        /// <summary>
        /// The constraint lets one factory build plain stock lines as well as the product and raw
        /// material lines, all of which derive from EstoqueDTO.
        /// </summary>
        public static T Estoque<T>(int idItem, int idLocal, string lote, decimal quantidade) where T : EstoqueDTO, new() =>
            new T { ItemDeEstoque = new ItemDeEstoqueDTO { Id = idItem }, LocalDeArmazenagem = new LocalDeArmazenagemDTO { Id = idLocal }, NumeroDoLote = lote, Quantidade = quantidade };
    }
}
