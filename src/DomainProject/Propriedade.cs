/*
 * Property names passed to NotifiqueMudancaDePropriedade. Each member name is raised unchanged as
 * the property name.
 */
namespace Domain
{
    public enum Propriedade
    {
        AnoAgricola,
        Data,
        IdFabricacao,
        IdItemDeEstoque,
        IdLocalDeArmazenagem,
        IdLocalDeArmazenagemDoProduto,
        IdProduto,
        ItemDeEstoque,
        LocalDeArmazenagem,
        LocalDeArmazenagemDoProduto,
        NumeroDoLote,
        NumeroDoLoteDoProduto,
        NumeroProducao,
        Produto,
        Quantidade,
        QuantidadeDeProduto,
        Rendimento
    }
}
