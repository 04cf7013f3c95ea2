/*
 * Property names passed to OnPropertyChanged. Each member's name becomes the PropertyName raised,
 * so renaming a member changes the notifications that subscribers receive.
 */
namespace Domain
{
    public enum ObservedProperty
    {
        AnoAgricola,
        ChaveDeEstoque,
        ChavesDeEstoque,
        Data,
        IdBeneficiamento,
        IdItemDeEstoque,
        IdLocalDeArmazenagem,
        IdLocalDeArmazenagemDaMateriaPrima,
        IdMateriaPrima,
        ItemDeEstoque,
        LocalDeArmazenagem,
        LocalDeArmazenagemDaMateriaPrima,
        MateriaPrima,
        NumeroDoLote,
        NumeroDoLoteDeMateriaPrima,
        Quantidade,
        QuantidadeDeMateriaPrima,
        QuantidadeEmUnidadesBasicas,
        Rendimento,
        Valor,
        ValorDaMateriaPrima
    }
}
