/*
 * Carries a manufacturing between layers: one output product made from a list of raw materials.
 * This is the reverse of the processing shape.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class FabricacaoDTO
    {
        public DateTime Data { get; set; }
        public string NumeroProducao { get; set; }
        public EstoqueDTO Produto { get; set; }
        public byte[] TimeStamp { get; set; }
        /// <summary>
        /// Starts empty, so callers can Add directly.
        /// </summary>
        public List<MateriaPrimaDTO> MateriasPrimas { get; set; } = new List<MateriaPrimaDTO>();

        public class MateriaPrimaDTO : EstoqueDTO
        {
            public int Id { get; set; }
            public int IdFabricacao { get; set; }
        }
    }
}
