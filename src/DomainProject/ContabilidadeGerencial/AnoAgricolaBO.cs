/*
 * An agricultural year bounded by two dates, for example 1 July 2026 to 30 June 2027 in the
 * example.
 */
using System;

namespace Domain.ContabilidadeGerencial
{
    public class AnoAgricolaBO : BasicBO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
    }
}
