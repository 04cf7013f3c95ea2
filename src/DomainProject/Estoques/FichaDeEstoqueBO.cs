/*
 * Replays a stock card. Starting from an opening quantity and value, it walks the lines in list
 * order and recomputes each exit at the running average cost. Entries keep the value they were
 * given. Each exit whose value changes yields an event naming its origin, so the caller can
 * re-post it. The item is looked up lazily through the repository.
 */
using Domain.Evento;
using System;
using System.Collections.Generic;

namespace Domain.Estoques
{
    public class FichaDeEstoqueBO : BasicBO
    {
        /// <summary>
        /// Cached after the first lookup, so later changes to IdItemDeEstoque do not refresh it.
        /// </summary>
        ItemDeEstoqueBO itemDeEstoque;

        public int IdItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public string NumeroDoLote { get; set; }
        public decimal QuantidadeInicial { get; set; }
        public decimal ValorInicial { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();

        public ItemDeEstoqueBO ItemDeEstoque
        {
            get
            {
                if (itemDeEstoque != null) return itemDeEstoque;

                // Repositorio must be set before the first read. An unknown id throws.
                itemDeEstoque = repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque);

                if (itemDeEstoque == null)
                    throw new Exception("Item de estoque não cadastrado!");

                itemDeEstoque.Repositorio = itemDeEstoque.Repositorio ?? repositorio;

                return itemDeEstoque;
            }
        }

        public List<EventoBO> Recalcula()
        {
            var eventos = new List<EventoBO>();
            // Running totals that are carried from line to line.
            var quantidade = QuantidadeInicial;
            var valor = ValorInicial;

            foreach (var item in Itens)
            {
                // Only the exact text "SAIDA" counts as an exit. Any other nature is treated as an
                // entry.
                if (item.Natureza == "SAIDA")
                {
                    // This check runs before any division, so an exit from a zero balance throws
                    // instead of dividing by zero. Lines already corrected stay changed.
                    if (item.QuantidadeMovimento > quantidade)
                        throw new Exception($"Saldo insuficiente de {ItemDeEstoque.Nome} em {item.DataReferencia:dd/MM/yyyy}!");

                    // An exit of the whole balance takes the whole remaining value, so no rounding
                    // residue is left behind. Otherwise the unit cost is rounded to 4 places and
                    // the product to 2, with midpoints going to the even digit. For example, 2500
                    // / 1000 = 2.5000, and 2.5000 × 200 = 500.00.
                    var valorMovimento = item.QuantidadeMovimento == quantidade ? valor : Decimal.Round(Decimal.Round(valor / quantidade, 4) * item.QuantidadeMovimento, 2);

                    if (item.ValorMovimento != valorMovimento)
                    {
                        item.ValorMovimento = valorMovimento;
                        // One event is added per corrected line. The same origin can appear more
                        // than once.
                        eventos.Add(new EventoBO { Origem = item.Origem, IdOrigem = item.IdOrigem });
                    }

                    // The totals subtract the corrected value. Continuing the example, 800 KG
                    // worth 2000 remain.
                    quantidade -= item.QuantidadeMovimento;
                    valor -= item.ValorMovimento;
                }
                else
                {
                    quantidade += item.QuantidadeMovimento;
                    valor += item.ValorMovimento;
                }
            }

            return eventos;
        }

        public class Item : BasicBO
        {
            public DateTime DataEHora { get; set; }
            public DateTime DataReferencia { get; set; }
            public string Historico { get; set; }
            public int IdItemDeEstoque { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public int IdOrigem { get; set; }
            public int IdUnidadeDeMedida { get; set; }
            public int IdUnidadeDeVolume { get; set; }
            public int IdUsuario { get; set; }
            public decimal Multiplo { get; set; }
            public string Natureza { get; set; }
            public decimal NumeroDeVolumes { get; set; }
            public string NumeroDocumento { get; set; }
            public string NumeroDoLote { get; set; }
            public string Origem { get; set; }
            public decimal QuantidadeMovimento { get; set; }
            public decimal ValorMovimento { get; set; }
        }

        public class Chave
        {
            public int IdItemDeEstoque { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public string NumeroDoLote { get; set; }
        }
    }
}
