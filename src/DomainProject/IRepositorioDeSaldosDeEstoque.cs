/*
 * Returns balances for a set of item, place and lot groups at a date. The example passes one group
 * and takes the single result.
 */
using DataTransfer.DTO;
using Domain.Estoques;
using System;
using System.Collections.Generic;

namespace Domain
{
    public interface IRepositorioDeSaldosDeEstoque
    {
        IEnumerable<SaldoDeEstoqueBO> ListaSaldos(IEnumerable<LocalItemLoteDTO> grupos, DateTime data);
    }
}
