/*
 * Carries a processing between layers: one raw-material input consumed and a list of output
 * products, with the date and a concurrency stamp.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class BeneficiamentoDTO
    {
        public DateTime Data { get; set; }
        public EstoqueDTO MateriaPrima { get; set; }
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can Add without a null check.
        /// </summary>
        public List<ProdutoDTO> Produtos { get; set; } = new List<ProdutoDTO>();

        public class ProdutoDTO : EstoqueDTO
        {
            public int Id { get; set; }
            public int IdBeneficiamento { get; set; }
            public decimal QuantidadeEmUnidadesBasicas { get; set; }
            public decimal Rendimento { get; set; }
        }
    }
}
