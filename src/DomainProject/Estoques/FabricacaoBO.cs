/*
 * Models a production run in which raw materials are taken out of stock to make a product, and
 * turns that run into stock movements and an accounting entry. Property setters ignore unchanged
 * values, raise change notifications and drop any cached related object, so the lazy getters
 * reload it from the repository on the next read. Atualiza loads the object from a DTO and
 * rebuilds its raw-material list. CriaMovimentosDeEstoque then yields one outgoing movement per
 * raw material followed by one incoming movement for the product, and Contabiliza turns those
 * movements into an entry with credit and debit parts. Each raw material listens to this object's
 * PropertyChanged, so it follows later changes to the parent's Id and Repositorio.
 */
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Domain.Estoques
{
    public class FabricacaoBO : BasicBO
    {
        private int idProduto;
        private int idLocalDeArmazenagemDoProduto;
        private DateTime data;
        /// <summary>
        /// Cached related objects. Null means not loaded yet; the matching getters fill them from
        /// the repository.
        /// </summary>
        ItemDeEstoqueBO produto;
        LocalDeArmazenagemBO localDeArmazenagemDoProduto;
        AnoAgricolaBO anoAgricola;
        private string numeroProducao;
        private string numeroDoLoteDoProduto;
        private decimal quantidadeDeProduto;

        public DateTime Data
        {
            get { return data; }
            set
            {
                if (DateTime.Equals(data, value)) return;

                data = value;

                // The agricultural year is looked up from the date, so listeners of AnoAgricola
                // are told too. Clearing the cache makes the next read query the year for the new
                // date.
                NotifiqueMudancaDePropriedade(Propriedade.AnoAgricola);
                NotifiqueMudancaDePropriedade(Propriedade.Data);

                anoAgricola = null;
            }
        }

        public string NumeroProducao
        {
            get { return numeroProducao; }
            set
            {
                // Ordinal comparison: two nulls count as equal, so setting null again raises no
                // notification.
                if (string.Equals(numeroProducao, value, StringComparison.Ordinal)) return;

                numeroProducao = value;

                NotifiqueMudancaDePropriedade(Propriedade.NumeroProducao);
            }
        }

        public int IdProduto
        {
            get { return idProduto; }
            set
            {
                if (idProduto == value) return;

                idProduto = value;

                // Produto depends on this id, so it is notified as well, and its cache is cleared
                // to force a reload.
                NotifiqueMudancaDePropriedade(Propriedade.Produto);
                NotifiqueMudancaDePropriedade(Propriedade.IdProduto);

                produto = null;
            }
        }

        public int IdLocalDeArmazenagemDoProduto
        {
            get { return idLocalDeArmazenagemDoProduto; }
            set
            {
                if (idLocalDeArmazenagemDoProduto == value) return;

                idLocalDeArmazenagemDoProduto = value;

                NotifiqueMudancaDePropriedade(Propriedade.LocalDeArmazenagemDoProduto);
                NotifiqueMudancaDePropriedade(Propriedade.IdLocalDeArmazenagemDoProduto);

                localDeArmazenagemDoProduto = null;
            }
        }

        public string NumeroDoLoteDoProduto
        {
            get { return numeroDoLoteDoProduto; }
            set
            {
                if (string.Equals(numeroDoLoteDoProduto, value, StringComparison.Ordinal)) return;

                numeroDoLoteDoProduto = value;

                NotifiqueMudancaDePropriedade(Propriedade.NumeroDoLoteDoProduto);
            }
        }

        public decimal QuantidadeDeProduto
        {
            get { return quantidadeDeProduto; }
            set
            {
                // decimal.Equals compares numeric value and ignores scale, so replacing 1.0 with
                // 1.00 raises no notification.
                if (decimal.Equals(quantidadeDeProduto, value)) return;

                quantidadeDeProduto = value;

                NotifiqueMudancaDePropriedade(Propriedade.QuantidadeDeProduto);
            }
        }

        public ItemDeEstoqueBO Produto
        {
            get
            {
                // Loaded once per id. On a failed lookup nothing is cached and the exception is
                // thrown, so the next read queries again.
                if (produto != null) return produto;

                produto = repositorio.ItensDeEstoque.Consulta(idProduto);

                if (produto == null)
                    throw new Exception("Produto não cadastrado!");

                // Gives the loaded object this object's repository only when it has none of its
                // own.
                produto.Repositorio = produto.Repositorio ?? repositorio;

                return produto;
            }
        }

        public LocalDeArmazenagemBO LocalDeArmazenagemDoProduto
        {
            get
            {
                if (localDeArmazenagemDoProduto != null) return localDeArmazenagemDoProduto;

                localDeArmazenagemDoProduto = repositorio.LocaisDeArmazenagem.ConsultaLocal(IdLocalDeArmazenagemDoProduto);

                if (localDeArmazenagemDoProduto == null)
                    throw new Exception("Local de armazenagem do produto não cadastrado!");

                localDeArmazenagemDoProduto.Repositorio = localDeArmazenagemDoProduto.Repositorio ?? repositorio;

                return localDeArmazenagemDoProduto;
            }
        }

        public AnoAgricolaBO AnoAgricola
        {
            get
            {
                if (anoAgricola != null) return anoAgricola;

                // Finds the year that holds the current date. Reads the field directly, with the
                // same value the Data property returns.
                anoAgricola = repositorio.AnosAgricolas.ConsultaAno(data);

                if (anoAgricola == null)
                    throw new Exception("Ano não cadastrado!");

                anoAgricola.Repositorio = anoAgricola.Repositorio ?? repositorio;

                return anoAgricola;
            }
        }

        /// <summary>
        /// Items added straight to this list skip AdicionaMateriaPrima, so they get no parent id,
        /// no repository and no subscription to parent changes.
        /// </summary>
        public List<MateriaPrimaBO> MateriasPrimas { get; } = new List<MateriaPrimaBO>();

        public void AdicionaMateriaPrima(MateriaPrimaBO materiaPrima)
        {
            MateriasPrimas.Add(materiaPrima);

            // Copies the parent's current Id. If the parent is still new, a later change to its Id
            // reaches the item through FabricacaoChanged. No duplicate check: adding the same
            // object twice lists it twice and subscribes its handler twice.
            materiaPrima.IdFabricacao = Id;
            materiaPrima.Repositorio = repositorio;
            PropertyChanged += materiaPrima.FabricacaoChanged;
        }

        public void AdicionaMateriasPrimas(IEnumerable<MateriaPrimaBO> materiasPrimasAAdicionar)
        {
            foreach (var materia in materiasPrimasAAdicionar)
                AdicionaMateriaPrima(materia);
        }

        public void RemoveMateriaPrima(MateriaPrimaBO materiaPrima)
        {
            // Unsubscribes before removing, so a removed item no longer reacts to the parent.
            // List.Remove drops only the first matching entry.
            PropertyChanged -= materiaPrima.FabricacaoChanged;
            MateriasPrimas.Remove(materiaPrima);
        }

        public void RemoveMateriasPrimas()
        {
            // Iterates a copy, because RemoveMateriaPrima changes the list and enumerating the
            // live list would throw InvalidOperationException.
            foreach (MateriaPrimaBO materia in MateriasPrimas.ToList()) RemoveMateriaPrima(materia);
        }

        public void Atualiza(FabricacaoDTO fabricacaoDTO)
        {
            Data = fabricacaoDTO.Data;
            NumeroProducao = fabricacaoDTO.NumeroProducao;

            // A DTO without Produto, or without its LocalDeArmazenagem or ItemDeEstoque, throws
            // NullReferenceException here.
            IdLocalDeArmazenagemDoProduto = fabricacaoDTO.Produto.LocalDeArmazenagem.Id;
            IdProduto = fabricacaoDTO.Produto.ItemDeEstoque.Id;

            NumeroDoLoteDoProduto = fabricacaoDTO.Produto.NumeroDoLote;
            QuantidadeDeProduto = fabricacaoDTO.Produto.Quantidade;

            TimeStamp = fabricacaoDTO.TimeStamp;

            // The raw-material list is rebuilt from scratch: old items are unsubscribed, and new
            // items are built from the DTO.
            RemoveMateriasPrimas();

            foreach (var materiaDTO in fabricacaoDTO.MateriasPrimas)
            {
                var materiaPrimaBO = new MateriaPrimaBO()
                {
                    Id = materiaDTO.Id,
                    IdFabricacao = materiaDTO.IdFabricacao,
                    IdItemDeEstoque = materiaDTO.ItemDeEstoque.Id,
                    IdLocalDeArmazenagem = materiaDTO.LocalDeArmazenagem.Id,
                    NumeroDoLote = materiaDTO.NumeroDoLote,
                    Quantidade = materiaDTO.Quantidade
                };

                // This overwrites the IdFabricacao taken from the DTO with this object's Id and
                // attaches the repository.
                AdicionaMateriaPrima(materiaPrimaBO);
            }
        }

        public List<MovimentoDeEstoqueBO> CriaMovimentosDeEstoque()
        {
            // One (local, item, lot) key per raw material, used to fetch all stock balances in a
            // single repository call.
            var gruposEnderecoLoteItem = MateriasPrimas
                .Select(m => new LocalItemLoteDTO { IdLocal = m.IdLocalDeArmazenagem, IdItem = m.IdItemDeEstoque, NumeroDoLote = m.NumeroDoLote })
                .ToList();

            // The balances are read as of the production date. ToDictionary throws
            // ArgumentException if the repository returns two balances with the same key.
            // Anonymous types compare by value over all their properties, so the key built again
            // below matches as long as it keeps the same property names, types and order.
            var saldos = repositorio.SaldosDeEstoque
                .ListaSaldos(gruposEnderecoLoteItem, data)
                .ToDictionary(
                    s => new { IdLocal = s.IdLocal, IdItem = s.IdItem, NumeroDoLote = s.NumeroDoLote },
                    s => s);

            var movimentosDeEstoque = new List<MovimentoDeEstoqueBO>();

            foreach (var materia in MateriasPrimas)
            {
                var grupo = new { IdLocal = materia.IdLocalDeArmazenagem, IdItem = materia.IdItemDeEstoque, NumeroDoLote = materia.NumeroDoLote };
                // With no balance on record, an empty SaldoDeEstoqueBO supplies the cost and
                // value.
                var saldo = saldos.ContainsKey(grupo) ? saldos[grupo] : new SaldoDeEstoqueBO();

                // Historico reads Produto and LocalDeArmazenagemDoProduto, so a product or
                // destination that is not registered throws here. DataEHora is the time of
                // creation, while DataReferencia is the production date.
                var movimento = new MovimentoDeEstoqueBO
                {
                    CustoMedio = saldo.CustoMedio,
                    DataEHora = DateTime.Now,
                    DataReferencia = Data,
                    Historico = $"FABRICAÇÃO DE {QuantidadeDeProduto:#,##0.00} {Produto.Unidade.Abreviatura} DE {Produto.Nome}, DESTINO {LocalDeArmazenagemDoProduto.Nome}",
                    IdItem = materia.IdItemDeEstoque,
                    IdLocal = materia.IdLocalDeArmazenagem,
                    IdOrigem = Id,
                    IdUnidadeDeMedida = materia.ItemDeEstoque.IdUnidade,
                    IdUnidadeDeVolume = materia.ItemDeEstoque.IdUnidade,
                    IdUsuario = repositorio.Usuarios.ConsultaUsuarioDaSessao().Id,
                    Multiplo = 1,
                    Natureza = "SAIDA",
                    NumeroDeVolumes = materia.Quantidade,
                    NumeroDoLote = materia.NumeroDoLote,
                    Origem = "Fabricação",
                    Quantidade = materia.Quantidade,
                    Repositorio = repositorio
                };

                // Taking the whole balance moves its recorded value exactly, so the location keeps
                // no rounding remainder. Otherwise the value is the quantity times the average
                // cost, rounded to cents. Example: taking 2 of 3 units at 3.3333 gives 6.67.
                movimento.Valor = movimento.Quantidade == saldo.Quantidade ? saldo.Valor : decimal.Round(materia.Quantidade * movimento.CustoMedio, 2);

                movimentosDeEstoque.Add(movimento);
            }

            // First throws InvalidOperationException when there are no raw materials, so a run
            // needs at least one.
            var movimentoBase = movimentosDeEstoque.First();

            // The product's cost is the total value consumed, spread over the quantity produced.
            // Example: outputs of 6.67 and 3.33 for 4 units give 10.00 / 4 = 2.5000. A
            // QuantidadeDeProduto of zero throws DivideByZeroException. Its Valor equals the sum
            // of the outputs, so value moves from the materials to the product.
            var movimentoEntrada = new MovimentoDeEstoqueBO
            {
                CustoMedio = decimal.Round(movimentosDeEstoque.Sum(m => m.Valor) / QuantidadeDeProduto, 4),
                DataEHora = DateTime.Now,
                DataReferencia = Data,
                Historico = movimentoBase.Historico,
                IdItem = IdProduto,
                IdLocal = IdLocalDeArmazenagemDoProduto,
                IdOrigem = Id,
                IdUnidadeDeMedida = Produto.IdUnidade,
                IdUnidadeDeVolume = Produto.IdUnidade,
                IdUsuario = repositorio.Usuarios.ConsultaUsuarioDaSessao().Id,
                Multiplo = 1,
                Natureza = "ENTRADA",
                NumeroDeVolumes = QuantidadeDeProduto,
                NumeroDoLote = NumeroDoLoteDoProduto,
                Origem = "Fabricação",
                Quantidade = QuantidadeDeProduto,
                Repositorio = repositorio,
                Valor = movimentosDeEstoque.Sum(m => m.Valor)
            };

            // The incoming movement always comes last in the list, after the outgoing ones.
            movimentosDeEstoque.Add(movimentoEntrada);

            return movimentosDeEstoque;
        }

        public LancamentoContabilBO Contabiliza(IEnumerable<MovimentoDeEstoqueBO> movimentosDeEstoque)
        {
            // Movements are split by the Natureza strings set in CriaMovimentosDeEstoque. With no
            // ENTRADA movement, movimentoEntrada is null and the next statement throws
            // NullReferenceException.
            var movimentosSaida = movimentosDeEstoque.Where(m => m.Natureza == "SAIDA").ToList();
            var movimentoEntrada = movimentosDeEstoque.FirstOrDefault(m => m.Natureza == "ENTRADA");

            var lancamento = new LancamentoContabilBO
            {
                IdOrigem = Id,
                Origem = "Fabricação",
                DataReferencia = Data,
                Historico = movimentoEntrada.Historico,
                IdAnoAgricola = AnoAgricola.Id,
                IdEmpresa = LocalDeArmazenagemDoProduto.IdEmpresa,
                NumeroDocumento = $"Fabricação {Id}",
                Repositorio = repositorio,
                Valor = movimentoEntrada.Valor
            };

            // One credit part per outgoing movement, posted to the account of the consumed item's
            // stock group. Materials from the same group give separate parts rather than one
            // summed part.
            foreach (var movimento in movimentosSaida)
            {
                var partidaCredito = new LancamentoContabilBO.Partida
                {
                    IdContaContabil = movimento.ItemDeEstoque.GrupoDeEstoque.IdContaContabil,
                    ValorCredito = movimento.Valor
                };

                lancamento.AdicionaPartida(partidaCredito);
            }

            // A single debit part for the whole incoming value, posted to the account of the
            // product's stock group.
            var partidaDebito = new LancamentoContabilBO.Partida
            {
                IdContaContabil = movimentoEntrada.ItemDeEstoque.GrupoDeEstoque.IdContaContabil,
                ValorDebito = movimentoEntrada.Valor
            };

            lancamento.AdicionaPartida(partidaDebito);

            // Valida runs before the entry is returned, so any failure it raises reaches the
            // caller and no entry is returned.
            lancamento.Valida();

            return lancamento;
        }

        /// <summary>
        /// One raw material consumed by the production run, with lazy lookups of its item and
        /// location that work like the parent's.
        /// </summary>
        public class MateriaPrimaBO : BasicBO
        {
            private int idFabricacao;
            private int idItemDeEstoque;
            private int idLocalDeArmazenagem;
            private decimal quantidade;
            private decimal rendimento;
            private string numeroDoLote;

            ItemDeEstoqueBO itemDeEstoque;
            LocalDeArmazenagemBO localDeArmazenagem;

            public int IdFabricacao
            {
                get { return idFabricacao; }
                set
                {
                    if (idFabricacao == value) return;
                    idFabricacao = value;
                    NotifiqueMudancaDePropriedade(Propriedade.IdFabricacao);
                }
            }

            public int IdLocalDeArmazenagem
            {
                get { return idLocalDeArmazenagem; }
                set
                {
                    if (idLocalDeArmazenagem == value) return;

                    idLocalDeArmazenagem = value;

                    // Clears only the location cache; the item stays loaded.
                    NotifiqueMudancaDePropriedade(Propriedade.LocalDeArmazenagem);
                    NotifiqueMudancaDePropriedade(Propriedade.IdLocalDeArmazenagem);

                    localDeArmazenagem = null;
                }
            }

            public int IdItemDeEstoque
            {
                get { return idItemDeEstoque; }
                set
                {
                    if (idItemDeEstoque == value) return;

                    idItemDeEstoque = value;

                    // LocalDeArmazenagem is notified as well, but only the item cache is cleared.
                    NotifiqueMudancaDePropriedade(Propriedade.ItemDeEstoque);
                    NotifiqueMudancaDePropriedade(Propriedade.LocalDeArmazenagem);
                    NotifiqueMudancaDePropriedade(Propriedade.IdItemDeEstoque);

                    itemDeEstoque = null;
                }
            }

            public string NumeroDoLote
            {
                get { return numeroDoLote; }
                set
                {
                    if (string.Equals(numeroDoLote, value, StringComparison.Ordinal)) return;

                    numeroDoLote = value;
                    NotifiqueMudancaDePropriedade(Propriedade.NumeroDoLote);
                }
            }

            public decimal Quantidade
            {
                get { return quantidade; }
                set
                {
                    if (decimal.Equals(quantidade, value)) return;

                    quantidade = value;
                    NotifiqueMudancaDePropriedade(Propriedade.Quantidade);
                }
            }

            public decimal Rendimento
            {
                get { return rendimento; }
                set
                {
                    if (decimal.Equals(rendimento, value)) return;

                    rendimento = value;
                    NotifiqueMudancaDePropriedade(Propriedade.Rendimento);
                }
            }

            public ItemDeEstoqueBO ItemDeEstoque
            {
                get
                {
                    if (itemDeEstoque != null) return itemDeEstoque;

                    itemDeEstoque = repositorio.ItensDeEstoque.Consulta(idItemDeEstoque);

                    if (itemDeEstoque == null)
                        throw new Exception("Item de estoque não cadastrado!");

                    itemDeEstoque.Repositorio = itemDeEstoque.Repositorio ?? repositorio;

                    return itemDeEstoque;
                }
            }

            public LocalDeArmazenagemBO LocalDeArmazenagem
            {
                get
                {
                    if (localDeArmazenagem != null) return localDeArmazenagem;

                    localDeArmazenagem = repositorio.LocaisDeArmazenagem.ConsultaLocal(idLocalDeArmazenagem);

                    // The error message reads ItemDeEstoque, which itself throws if the item is
                    // not registered either.
                    if (localDeArmazenagem == null)
                        throw new Exception($"Local de armazenagem de {ItemDeEstoque.Nome} não cadastrado!");

                    localDeArmazenagem.Repositorio = localDeArmazenagem.Repositorio ?? repositorio;

                    return localDeArmazenagem;
                }
            }

            /// <summary>
            /// Lets the item follow its parent: a new parent Id is copied to IdFabricacao, and a
            /// new repository replaces its own. All other property names are ignored. A sender that
            /// is not a FabricacaoBO makes the cast yield null and throws NullReferenceException.
            /// </summary>
            public void FabricacaoChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Id":
                        IdFabricacao = (sender as FabricacaoBO).Id;
                        break;
                    case "Repositorio":
                        // Assigns the field directly, which bypasses the Repositorio setter.
                        repositorio = (sender as FabricacaoBO).Repositorio;
                        break;
                }
            }
        }
    }
}
