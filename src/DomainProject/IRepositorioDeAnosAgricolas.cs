/*
 * Finds the agricultural year that applies to a given date.
 */
using Domain.ContabilidadeGerencial;
using System;

namespace Domain
{
    public interface IRepositorioDeAnosAgricolas
    {
        AnoAgricolaBO ConsultaAno(DateTime data);
    }
}
