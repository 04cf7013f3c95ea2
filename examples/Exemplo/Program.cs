/*
 * Runs a worked example against an in-memory repository. It first registers a KG unit, two stock
 * groups, five items, one storage place, an agricultural year and two opening entries. Next it
 * builds a manufacturing from DTOs, adds its stock movements to the repository, and prints them
 * with its accounting entry. It then builds a processing, prepares one stock card per stock key
 * with opening balances and earlier exits, runs the stock update, and prints the card lines, the
 * re-posting events and the accounting entry. Finally it prints the property names a CFOP object
 * raises for three assignments.
 */
using DataTransfer.DTO;
using Domain;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Stubs;
using System;
using System.Collections.Generic;
using System.Linq;

var kg = new UnidadeBO { Id = 1, Abreviatura = "KG" };
// Raw materials use ledger account 1101 and finished products use 1102, so items 1–2 and 3–5 post
// to different accounts.
var materiasPrimas = new GrupoDeEstoqueBO { Id = 1, IdContaContabil = 1101 };
var produtos = new GrupoDeEstoqueBO { Id = 2, IdContaContabil = 1102 };
// The repository carries the session user, Id 7.
var repositorio = new RepositorioEmMemoria { UsuarioDaSessao = new UsuarioBO { Id = 7 } };
foreach (var (id, nome, grupo) in new[] { (1, "SOJA", materiasPrimas), (2, "MILHO", materiasPrimas), (3, "RAÇÃO", produtos), (4, "SOJA BENEFICIADA", produtos), (5, "RESÍDUO", produtos) })
    repositorio.Itens.Add(new ItemDeEstoqueBO { Id = id, Nome = nome, IdUnidade = kg.Id, Unidade = kg, GrupoDeEstoque = grupo });
repositorio.Locais.Add(new LocalDeArmazenagemBO { Id = 1, Nome = "ARMAZÉM CENTRAL", IdEmpresa = 1 });
repositorio.Anos.Add(new AnoAgricolaBO { Id = 2026, DataInicial = new DateTime(2026, 7, 1), DataFinal = new DateTime(2027, 6, 30) });
// These are opening entries dated 1 December, before the 10 December operations. Soy is 1000 KG
// for 2500 (2.50 per KG) and corn is 500 KG for 610 (1.22 per KG).
repositorio.Movimentos.Add(new MovimentoDeEstoqueBO { IdItem = 1, IdLocal = 1, NumeroDoLote = "S-01", Natureza = "ENTRADA", Quantidade = 1000, Valor = 2500, DataReferencia = new DateTime(2026, 12, 1) });
repositorio.Movimentos.Add(new MovimentoDeEstoqueBO { IdItem = 2, IdLocal = 1, NumeroDoLote = "M-01", Natureza = "ENTRADA", Quantidade = 500, Valor = 610, DataReferencia = new DateTime(2026, 12, 1) });

var data = new DateTime(2026, 12, 10);
var local = new LocalDeArmazenagemDTO { Id = 1 };
// Builds any EstoqueDTO subtype with only the item id, the shared place 1, a lot and a quantity.
// The new() constraint lets it build the nested DTO classes too.
T estoque<T>(int idItem, string lote, decimal quantidade) where T : EstoqueDTO, new() => new T { ItemDeEstoque = new ItemDeEstoqueDTO { Id = idItem }, LocalDeArmazenagem = local, NumeroDoLote = lote, Quantidade = quantidade };
void imprime(LancamentoContabilBO lancamento)
{
    Console.WriteLine($"  Lançamento {lancamento.NumeroDocumento}: ano {lancamento.IdAnoAgricola}, empresa {lancamento.IdEmpresa}, valor {lancamento.Valor:N2}");
    foreach (var partida in lancamento.Partidas)
        Console.WriteLine($"    conta {partida.IdContaContabil}: débito {partida.ValorDebito:N2}, crédito {partida.ValorCredito:N2}");
}

Console.WriteLine("Fabricação de 300 KG de RAÇÃO com 200 KG de SOJA e 500 KG de MILHO");
var fabricacaoDTO = new FabricacaoDTO { Data = data, NumeroProducao = "P-1", Produto = estoque<EstoqueDTO>(3, "R-01", 300) };
fabricacaoDTO.MateriasPrimas.Add(estoque<FabricacaoDTO.MateriaPrimaDTO>(1, "S-01", 200));
fabricacaoDTO.MateriasPrimas.Add(estoque<FabricacaoDTO.MateriaPrimaDTO>(2, "M-01", 500));
var fabricacao = new FabricacaoBO { Repositorio = repositorio };
fabricacao.Atualiza(fabricacaoDTO);
fabricacao.Id = 1;
var movimentos = fabricacao.CriaMovimentosDeEstoque();
// The movements go into the repository before the processing step, which reads balances from the
// same repository.
repositorio.Movimentos.AddRange(movimentos);
foreach (var m in movimentos)
    Console.WriteLine($"  {m.Natureza} item {m.IdItem} lote {m.NumeroDoLote}: {m.Quantidade:N2} KG a {m.CustoMedio:N4} = {m.Valor:N2} (origem {m.Origem} {m.IdOrigem}, usuário {m.IdUsuario})");
imprime(fabricacao.Contabiliza(movimentos));

Console.WriteLine("Beneficiamento de 400 KG de SOJA em 370 KG de SOJA BENEFICIADA e 30 KG de RESÍDUO");
var beneficiamentoDTO = new BeneficiamentoDTO { Data = data, MateriaPrima = estoque<EstoqueDTO>(1, "S-01", 400) };
beneficiamentoDTO.Produtos.Add(estoque<BeneficiamentoDTO.ProdutoDTO>(4, "SB-01", 370));
beneficiamentoDTO.Produtos.Add(estoque<BeneficiamentoDTO.ProdutoDTO>(5, null, 30));
var beneficiamento = new BeneficiamentoBO { Repositorio = repositorio };
beneficiamento.Atualiza(beneficiamentoDTO);
beneficiamento.Id = 1;
// One card is built per stock key. Each card shares the repository, so its lazy ItemDeEstoque
// lookup can run.
var fichas = beneficiamento.ChavesDeEstoque
    .Select(c => new FichaDeEstoqueBO { IdItemDeEstoque = c.IdItemDeEstoque, IdLocalDeArmazenagem = c.IdLocalDeArmazenagem, NumeroDoLote = c.NumeroDoLote, Repositorio = repositorio })
    .ToList();
// The balance is taken on the day before the operations, so the card starts before the
// manufacturing exit that is added below.
var saldo = repositorio.ListaSaldos(new[] { new LocalItemLoteDTO { IdItem = 1, IdLocal = 1, NumeroDoLote = "S-01" } }, data.AddDays(-1)).Single();
fichas[0].QuantidadeInicial = saldo.Quantidade;
fichas[0].ValorInicial = saldo.Valor;
// Replays the manufacturing's 200 KG soy exit at the value its first movement carried. Recalcula
// may replace that value.
fichas[0].Itens.Add(new FichaDeEstoqueBO.Item { Id = 1, Natureza = "SAIDA", Origem = "Fabricação", IdOrigem = 1, DataReferencia = data, QuantidadeMovimento = 200, ValorMovimento = movimentos[0].Valor });
// The second card starts at 100 KG worth 300. Its sale takes the whole quantity, so at that point
// the exit takes the whole remaining value.
fichas[1].QuantidadeInicial = 100;
fichas[1].ValorInicial = 300;
fichas[1].Itens.Add(new FichaDeEstoqueBO.Item { Id = 2, Natureza = "SAIDA", Origem = "Venda", IdOrigem = 9, DataReferencia = data.AddDays(1), QuantidadeMovimento = 100, ValorMovimento = 300 });
var eventos = beneficiamento.AtualizaEstoques(fichas);
foreach (var ficha in fichas)
    foreach (var item in ficha.Itens)
        Console.WriteLine($"  ficha item {ficha.IdItemDeEstoque} lote {ficha.NumeroDoLote ?? "-"}: {item.DataReferencia:dd/MM} {item.Natureza} {item.QuantidadeMovimento:N2} KG = {item.ValorMovimento:N2} ({item.Origem} {item.IdOrigem})");
foreach (var evento in eventos)
    Console.WriteLine($"  evento: repostar {evento.Origem} {evento.IdOrigem}");
imprime(beneficiamento.Contabiliza());

Console.WriteLine("CFOP 5101");
var cfop = new CfopBO();
var campos = new List<string>();
// Collects every property name raised, to be printed after the three assignments.
cfop.PropertyChanged += (_, e) => campos.Add(e.PropertyName);
cfop.Nome = "VENDA DE PRODUÇÃO DO ESTABELECIMENTO";
cfop.Natureza = "SAIDA";
cfop.CreditoIcms = true;
Console.WriteLine($"  campos notificados: {string.Join(", ", campos)}");
