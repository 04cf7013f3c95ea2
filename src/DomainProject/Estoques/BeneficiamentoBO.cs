/*
 * Records a processing run that consumes one raw-material stock item and turns it into one or more
 * products. It posts the matching stock movements and builds the accounting entry. Properties
 * raise change notifications and cache the looked-up item, storage location and crop year until
 * their ids change. Atualiza loads the state from a DTO. AtualizaEstoques then posts the
 * raw-material exit and afterwards the product entries, which set each product's Valor.
 * Contabiliza reads those values, so it gives meaningful debits only after AtualizaEstoques. Each
 * ProdutoBO subscribes to its parent's PropertyChanged and so follows the parent's Id and
 * Repositorio.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Evento;

namespace Domain.Estoques
{
    /// <summary>
    /// Aggregate root of one processing run: the raw material, its lot, quantity and cost, plus the
    /// list of resulting products.
    /// </summary>
    public class BeneficiamentoBO : BasicBO
    {
        private int idMateriaPrima;
        private int idLocalDeArmazenagemDaMateriaPrima;
        private DateTime data;
        private string numeroDoLoteDeMateriaPrima;
        private decimal quantidadeDeMateriaPrima;
        private decimal valorDaMateriaPrima;
        /// <summary>
        /// Lazily loaded caches behind MateriaPrima, LocalDeArmazenagemDaMateriaPrima and
        /// AnoAgricola; each id or date setter nulls its cache so the next read queries the
        /// repository again.
        /// </summary>
        private ItemDeEstoqueBO materiaPrima;
        private LocalDeArmazenagemBO localDeArmazenagemDaMateriaPrima;
        private AnoAgricolaBO anoAgricola;

        public DateTime Data
        {
            get => data;
            set
            {
                if (DateTime.Equals(data, value))
                {
                    return;
                }
                data = value;
                // AnoAgricola is looked up by date, so a new date invalidates the cached year and
                // subscribers are told it changed as well.
                OnPropertyChanged(ObservedProperty.AnoAgricola);
                OnPropertyChanged(ObservedProperty.Data);
                anoAgricola = null;
            }
        }

        public int IdMateriaPrima
        {
            get => idMateriaPrima;
            set
            {
                if (idMateriaPrima == value)
                {
                    return;
                }
                idMateriaPrima = value;
                // The raw material id is part of the stock key, so both the single key and the key
                // list are announced as changed along with the item.
                OnPropertyChanged(ObservedProperty.MateriaPrima);
                OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                OnPropertyChanged(ObservedProperty.ChavesDeEstoque);
                OnPropertyChanged(ObservedProperty.IdMateriaPrima);
                materiaPrima = null;
            }
        }

        public int IdLocalDeArmazenagemDaMateriaPrima
        {
            get => idLocalDeArmazenagemDaMateriaPrima;
            set
            {
                if (idLocalDeArmazenagemDaMateriaPrima == value)
                {
                    return;
                }
                idLocalDeArmazenagemDaMateriaPrima = value;
                OnPropertyChanged(ObservedProperty.LocalDeArmazenagemDaMateriaPrima);
                OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                OnPropertyChanged(ObservedProperty.ChavesDeEstoque);
                OnPropertyChanged(ObservedProperty.IdLocalDeArmazenagemDaMateriaPrima);
                localDeArmazenagemDaMateriaPrima = null;
            }
        }

        public string NumeroDoLoteDeMateriaPrima
        {
            get => numeroDoLoteDeMateriaPrima;
            set
            {
                // Ordinal comparison; two nulls count as equal, so setting null over null raises
                // nothing.
                if (string.Equals(numeroDoLoteDeMateriaPrima, value, StringComparison.Ordinal))
                {
                    return;
                }
                numeroDoLoteDeMateriaPrima = value;
                OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                OnPropertyChanged(ObservedProperty.ChavesDeEstoque);
                OnPropertyChanged(ObservedProperty.NumeroDoLoteDeMateriaPrima);
            }
        }

        public decimal QuantidadeDeMateriaPrima
        {
            get => quantidadeDeMateriaPrima;
            set
            {
                if (decimal.Equals(quantidadeDeMateriaPrima, value))
                {
                    return;
                }
                quantidadeDeMateriaPrima = value;
                OnPropertyChanged(ObservedProperty.QuantidadeDeMateriaPrima);
            }
        }

        public decimal ValorDaMateriaPrima
        {
            get => valorDaMateriaPrima;
            set
            {
                if (decimal.Equals(valorDaMateriaPrima, value))
                {
                    return;
                }
                valorDaMateriaPrima = value;
                OnPropertyChanged(ObservedProperty.ValorDaMateriaPrima);
            }
        }

        /// <summary>
        /// Loads the item on first read and keeps it; throws when the id is not registered. An item
        /// that already carries a repository keeps it; otherwise it gets this object's.
        /// </summary>
        public ItemDeEstoqueBO MateriaPrima
        {
            get
            {
                if (materiaPrima != null)
                {
                    return materiaPrima;
                }
                materiaPrima = repositorio.ItensDeEstoque.Consulta(IdMateriaPrima);
                if (materiaPrima == null)
                {
                    throw new Exception($"Matéria prima não cadastrada!");
                }
                materiaPrima.Repositorio = materiaPrima.Repositorio ?? repositorio;
                return materiaPrima;
            }
        }

        public LocalDeArmazenagemBO LocalDeArmazenagemDaMateriaPrima
        {
            get
            {
                if (localDeArmazenagemDaMateriaPrima != null)
                {
                    return localDeArmazenagemDaMateriaPrima;
                }
                // Same lazy pattern as MateriaPrima, keyed by the location id; a missing location
                // throws instead of returning null.
                localDeArmazenagemDaMateriaPrima = repositorio.LocaisDeArmazenagem.ConsultaLocal(IdLocalDeArmazenagemDaMateriaPrima);
                if (localDeArmazenagemDaMateriaPrima == null)
                {
                    throw new Exception($"Local de armazenagem da matéria prima não cadastrado!");
                }
                localDeArmazenagemDaMateriaPrima.Repositorio = localDeArmazenagemDaMateriaPrima.Repositorio ?? repositorio;
                return localDeArmazenagemDaMateriaPrima;
            }
        }

        public AnoAgricolaBO AnoAgricola
        {
            get
            {
                if (anoAgricola != null)
                {
                    return anoAgricola;
                }
                // Looks up the crop year that contains the run's date; the cache is cleared by the
                // Data setter.
                anoAgricola = repositorio.AnosAgricolas.ConsultaAno(data);
                if (anoAgricola == null)
                {
                    throw new Exception($"Ano não cadastrado!");
                }
                anoAgricola.Repositorio = anoAgricola.Repositorio ?? repositorio;
                return anoAgricola;
            }
        }

        /// <summary>
        /// Builds a new key object on every read from the raw material's item, location and lot;
        /// nothing is cached.
        /// </summary>
        public FichaDeEstoqueBO.Chave ChaveDeEstoque => new FichaDeEstoqueBO.Chave
        {
            IdItemDeEstoque = IdMateriaPrima,
            IdLocalDeArmazenagem = IdLocalDeArmazenagemDaMateriaPrima,
            NumeroDoLote = NumeroDoLoteDeMateriaPrima
        };

        /// <summary>
        /// Lists every stock sheet key the run touches: the raw material key comes first, followed
        /// by the product keys.
        /// </summary>
        public List<FichaDeEstoqueBO.Chave> ChavesDeEstoque
        {
            get
            {
                var chavesDeEstoque = new List<FichaDeEstoqueBO.Chave>();
                chavesDeEstoque.Add(ChaveDeEstoque);
                foreach (var produto in Produtos)
                {
                    // A product key is skipped when an equal item/location/lot triple is already
                    // listed. For example, two products with the same item, location and lot yield
                    // a single key. A product that matches the raw material's own triple yields
                    // none.
                    if (chavesDeEstoque.Where(c => c.IdItemDeEstoque == produto.IdItemDeEstoque && c.IdLocalDeArmazenagem == produto.IdLocalDeArmazenagem && c.NumeroDoLote == produto.NumeroDoLote).FirstOrDefault() == null)
                    {
                        chavesDeEstoque.Add(produto.ChaveDeEstoque);
                    }
                }
                return chavesDeEstoque;
            }
        }

        /// <summary>
        /// Products of the run; only the methods below keep the event subscriptions in step with
        /// this list.
        /// </summary>
        public List<ProdutoBO> Produtos { get; } = new List<ProdutoBO>();

        /// <summary>
        /// Links the product to this run and shares the repository. The subscription makes later Id
        /// or Repositorio changes on the run flow into the product through BeneficiamentoChanged.
        /// </summary>
        public void AdicionaProduto(ProdutoBO produto)
        {
            Produtos.Add(produto);
            produto.IdBeneficiamento = Id;
            produto.Repositorio = repositorio;
            PropertyChanged += produto.BeneficiamentoChanged;
        }

        public void AdicionaProdutos(IEnumerable<ProdutoBO> produtosaAdicionar)
        {
            foreach (var produto in produtosaAdicionar)
            {
                AdicionaProduto(produto);
            }
        }

        public void RemoveProduto(ProdutoBO produto)
        {
            // Unsubscribes before removing, so a detached product stops reacting to this run.
            PropertyChanged -= produto.BeneficiamentoChanged;
            Produtos.Remove(produto);
        }

        public void RemoveProdutos()
        {
            // Iterates a copy because RemoveProduto changes Produtos; enumerating the live list
            // while removing would throw InvalidOperationException.
            foreach (var produto in Produtos.ToList())
            {
                RemoveProduto(produto);
            }
        }

        /// <summary>
        /// Copies the DTO through the setters so notifications fire and caches are cleared, then
        /// replaces the whole product list. ValorDaMateriaPrima is not read from the DTO; it is set
        /// by the raw-material exit in AtualizaEstoques.
        /// </summary>
        public void Atualiza(BeneficiamentoDTO beneficiamentoDTO)
        {
            Data = beneficiamentoDTO.Data;
            IdLocalDeArmazenagemDaMateriaPrima = beneficiamentoDTO.MateriaPrima.LocalDeArmazenagem.Id;
            IdMateriaPrima = beneficiamentoDTO.MateriaPrima.ItemDeEstoque.Id;
            NumeroDoLoteDeMateriaPrima = beneficiamentoDTO.MateriaPrima.NumeroDoLote;
            QuantidadeDeMateriaPrima = beneficiamentoDTO.MateriaPrima.Quantidade;
            TimeStamp = beneficiamentoDTO.TimeStamp;
            RemoveProdutos();
            foreach (var produtoDTO in beneficiamentoDTO.Produtos)
            {
                var produto = new ProdutoBO
                {
                    Id = produtoDTO.Id,
                    IdBeneficiamento = produtoDTO.IdBeneficiamento,
                    IdItemDeEstoque = produtoDTO.ItemDeEstoque.Id,
                    IdLocalDeArmazenagem = produtoDTO.LocalDeArmazenagem.Id,
                    NumeroDoLote = produtoDTO.NumeroDoLote,
                    Quantidade = produtoDTO.Quantidade,
                    QuantidadeEmUnidadesBasicas = produtoDTO.QuantidadeEmUnidadesBasicas,
                    Rendimento = produtoDTO.Rendimento
                };
                // AdicionaProduto overwrites the IdBeneficiamento taken from the DTO with this
                // run's Id.
                AdicionaProduto(produto);
            }
        }

        /// <summary>
        /// The first sheet is treated as the raw material's, and the whole collection is passed on
        /// as the product sheets. The exit must be posted first, because geraEstoquesDeProdutos
        /// looks up that exit entry and prices the products from it. Union merges both event lists
        /// and drops duplicates by the events' equality.
        /// </summary>
        public List<EventoBO> AtualizaEstoques(IEnumerable<FichaDeEstoqueBO> fichasDeEstoque)
        {
            var fichaDeEstoque = fichasDeEstoque.First();
            var eventosBaixaMateriaPrima = baixaEstoqueDeMateriaPrima(fichaDeEstoque);
            var eventosGeracaoProdutos = geraEstoquesDeProdutos(fichaDeEstoque, fichasDeEstoque);
            return eventosBaixaMateriaPrima.Union(eventosGeracaoProdutos).ToList();
        }

        /// <summary>
        /// Builds one entry: a credit of ValorDaMateriaPrima to the raw material group's account
        /// and a debit of each product's Valor to its group's account. Product values come from
        /// geraEstoquesDeProdutos, whose cent adjustment makes the debits add up to the credit.
        /// Valida runs before the entry is returned.
        /// </summary>
        public LancamentoContabilBO Contabiliza()
        {
            var lancamento = new LancamentoContabilBO
            {
                IdOrigem = Id,
                Origem = "Beneficiamento",
                DataReferencia = Data,
                Historico = $"BENEFICIAMENTO DE {QuantidadeDeMateriaPrima:#,##0.00} {MateriaPrima.Unidade.Abreviatura} DE {MateriaPrima.Nome}, ORIGEM {LocalDeArmazenagemDaMateriaPrima.Nome}",
                IdAnoAgricola = AnoAgricola.Id,
                IdEmpresa = LocalDeArmazenagemDaMateriaPrima.IdEmpresa,
                NumeroDocumento = $"Beneficiamento {Id}",
                Repositorio = repositorio,
                Valor = ValorDaMateriaPrima
            };
            var partida = new LancamentoContabilBO.Partida
            {
                IdContaContabil = MateriaPrima.GrupoDeEstoque.IdContaContabil,
                ValorCredito = ValorDaMateriaPrima
            };
            lancamento.AdicionaPartida(partida);
            foreach (var produto in Produtos)
            {
                var partidaDeProduto = new LancamentoContabilBO.Partida
                {
                    IdContaContabil = produto.ItemDeEstoque.GrupoDeEstoque.IdContaContabil,
                    ValorDebito = produto.Valor
                };
                lancamento.AdicionaPartida(partidaDeProduto);
            }
            lancamento.Valida();
            return lancamento;
        }

        private List<EventoBO> baixaEstoqueDeMateriaPrima(FichaDeEstoqueBO fichaDeEstoque)
        {
            // Movements of the same reference date on the raw material sheet, excluding any this
            // run posted earlier, so a repeated run does not count its own previous exit.
            var lancamentos = fichaDeEstoque.Itens.Where(i => i.DataReferencia == Data && !(i.IdOrigem == Id));
            var entradas = lancamentos.Where(m => m.Natureza == "ENTRADA").ToList();
            var saidas = lancamentos.Where(m => m.Natureza == "SAIDA").ToList();
            var quantidadeDeEntradas = entradas.Any() ? entradas.Sum(e => e.QuantidadeMovimento) : 0;
            var quantidadeDeSaidas = saidas.Any() ? saidas.Sum(e => e.QuantidadeMovimento) : 0;
            var valorDasEntradas = entradas.Any() ? entradas.Sum(e => e.ValorMovimento) : 0;
            var valorDasSaidas = saidas.Any() ? saidas.Sum(e => e.ValorMovimento) : 0;
            // The average cost uses the opening balance plus that day's entries and ignores the
            // day's exits. For example, 100 units worth 500.00 plus entries of 50 worth 280.00
            // give 780.00 / 150 = 5.2000 per unit. Consuming 30 units is then valued at 156.00.
            var quantidadeFinalExtorno = fichaDeEstoque.QuantidadeInicial + quantidadeDeEntradas;
            var valorFinalExtorno = fichaDeEstoque.ValorInicial + valorDasEntradas;
            // A zero quantity gives a unit cost of 0 instead of dividing by zero.
            var valorUnitario = quantidadeFinalExtorno == 0 ? 0 : Decimal.Round(valorFinalExtorno / quantidadeFinalExtorno, 4);
            var lancamento = new FichaDeEstoqueBO.Item
            {
                DataEHora = DateTime.Now,
                DataReferencia = Data,
                Historico = $"BENEFICIAMENTO DE {QuantidadeDeMateriaPrima:#,##0.00} {MateriaPrima.Unidade.Abreviatura} DE {MateriaPrima.Nome}, ORIGEM {LocalDeArmazenagemDaMateriaPrima.Nome}",
                IdItemDeEstoque = IdMateriaPrima,
                IdLocalDeArmazenagem = fichaDeEstoque.IdLocalDeArmazenagem,
                IdOrigem = Id,
                IdUnidadeDeMedida = fichaDeEstoque.ItemDeEstoque.IdUnidade,
                IdUnidadeDeVolume = fichaDeEstoque.ItemDeEstoque.IdUnidade,
                IdUsuario = repositorio.Usuarios.ConsultaUsuarioDaSessao().Id,
                Multiplo = 1,
                Natureza = "SAIDA",
                NumeroDeVolumes = 1,
                NumeroDocumento = $"Beneficiamento {Id}",
                NumeroDoLote = NumeroDoLoteDeMateriaPrima,
                Origem = "Beneficiamento",
                QuantidadeMovimento = QuantidadeDeMateriaPrima,
                Repositorio = repositorio,
                ValorMovimento = Decimal.Round(valorUnitario * QuantidadeDeMateriaPrima, 2)
            };
            fichaDeEstoque.Itens.Add(lancamento);
            // When this exit brings the quantity balance to exactly zero, any leftover value is
            // added to the exit so the value balance also reaches zero. For example, 30,000 units
            // worth 1.00 round to a unit cost of 0.0000 and an exit of 0.00. Consuming all 30,000
            // adds the 1.00 difference.
            if (fichaDeEstoque.QuantidadeInicial + quantidadeDeEntradas - quantidadeDeSaidas - lancamento.QuantidadeMovimento == 0)
            {
                var diferenca = fichaDeEstoque.ValorInicial + valorDasEntradas - valorDasSaidas - lancamento.ValorMovimento;
                if (diferenca != 0)
                {
                    lancamento.ValorMovimento += diferenca;
                }
            }
            // Sheet items are reordered by date, then nature (ENTRADA sorts before SAIDA), then Id
            // before recalculation, so the new exit sits with its own date's movements.
            var itensOrdenados = fichaDeEstoque.Itens.OrderBy(i => i.DataReferencia).ThenBy(i => i.Natureza).ThenBy(i => i.Id);
            fichaDeEstoque.Itens = itensOrdenados.ToList();
            var falhasAoRecalcular = new StringBuilder();
            var eventos = new List<EventoBO>();
            try
            {
                // A recalculation failure is kept only as its message and rethrown as a plain
                // Exception. The exit entry has already been added to the sheet's items at that
                // point.
                var eventosDoRecalculo = fichaDeEstoque.Recalcula();
                if (eventosDoRecalculo.Any())
                {
                    eventos.AddRange(eventosDoRecalculo);
                }
            }
            catch (Exception ex)
            {
                falhasAoRecalcular.AppendLine(ex.Message);
            }
            if (falhasAoRecalcular.Length > 0)
            {
                throw new Exception(falhasAoRecalcular.ToString());
            }
            // The run's raw material value is taken from the exit as it stands after Recalcula;
            // later pricing and Contabiliza rely on it.
            ValorDaMateriaPrima = lancamento.ValorMovimento;
            return eventos;
        }

        private List<EventoBO> geraEstoquesDeProdutos(FichaDeEstoqueBO fichaDeEstoqueDaMateriaPrima, IEnumerable<FichaDeEstoqueBO> fichasDeEstoqueDosProdutos)
        {
            // Finds this run's raw-material exit by origin and Id; it exists only if
            // baixaEstoqueDeMateriaPrima ran first on the same sheet object.
            var lancamentoDeBaixaDaMateriaPrima = fichaDeEstoqueDaMateriaPrima.Itens.Where(i => i.Origem == "Beneficiamento" && i.IdOrigem == Id).FirstOrDefault();
            if (lancamentoDeBaixaDaMateriaPrima == null)
            {
                throw new Exception("Baixa da matéria prima não localizada!");
            }
            // The unit cost of the products is the exit's value divided by its quantity, rounded
            // to four places. A zero quantity gives 0.
            var valorUnitario = lancamentoDeBaixaDaMateriaPrima.QuantidadeMovimento == 0 ? 0 : Decimal.Round(lancamentoDeBaixaDaMateriaPrima.ValorMovimento / lancamentoDeBaixaDaMateriaPrima.QuantidadeMovimento, 4);
            var lancamentos = new List<FichaDeEstoqueBO.Item>();
            foreach (var produto in Produtos)
            {
                // Finds each product's sheet by item, location and lot; lots match by value, and a
                // null lot matches a null lot. A product without a sheet aborts with an exception
                // before later products are processed.
                var fichaDeEstoque = fichasDeEstoqueDosProdutos.Where(f => f.IdItemDeEstoque == produto.IdItemDeEstoque && f.IdLocalDeArmazenagem == produto.IdLocalDeArmazenagem && (f.NumeroDoLote == produto.NumeroDoLote || f.NumeroDoLote == null && produto.NumeroDoLote == null)).FirstOrDefault();
                if (fichaDeEstoque == null)
                {
                    throw new Exception($"Ficha de estoque não localizada!");
                }
                var lancamento = new FichaDeEstoqueBO.Item
                {
                    ValorMovimento = Decimal.Round(produto.Quantidade * valorUnitario, 2),
                    DataEHora = DateTime.Now,
                    DataReferencia = Data,
                    Historico = $"BENEFICIAMENTO DE {QuantidadeDeMateriaPrima:#,##0.00} {MateriaPrima.Unidade.Abreviatura} DE {MateriaPrima.Nome}, ORIGEM {LocalDeArmazenagemDaMateriaPrima.Nome}",
                    IdItemDeEstoque = produto.IdItemDeEstoque,
                    IdLocalDeArmazenagem = fichaDeEstoque.IdLocalDeArmazenagem,
                    IdOrigem = Id,
                    IdUnidadeDeMedida = fichaDeEstoque.ItemDeEstoque.IdUnidade,
                    IdUnidadeDeVolume = fichaDeEstoque.ItemDeEstoque.IdUnidade,
                    IdUsuario = repositorio.Usuarios.ConsultaUsuarioDaSessao().Id,
                    Multiplo = 1,
                    Natureza = "ENTRADA",
                    NumeroDeVolumes = 1,
                    NumeroDocumento = $"Beneficiamento {Id}",
                    NumeroDoLote = produto.NumeroDoLote,
                    Origem = "Beneficiamento",
                    QuantidadeMovimento = produto.Quantidade,
                    Repositorio = repositorio
                };
                lancamentos.Add(lancamento);
                fichaDeEstoque.Itens.Add(lancamento);
                // The product's Valor mirrors its entry value so that Contabiliza can debit it.
                produto.Valor = lancamento.ValorMovimento;
            }
            var somaDosValoresDosLancamentos = lancamentos.Sum(e => e.ValorMovimento);
            // Rounding each product to cents can miss the exit's total, and the gap goes to the
            // last entry and the last product, which correspond because one entry is made per
            // product in order. For example, an exit of 3 units worth 100.00 gives 33.3333 per
            // unit. Three products of 1 unit are 33.33 each, totalling 99.99, so the last becomes
            // 33.34.
            var diferencaDeCentavos = lancamentoDeBaixaDaMateriaPrima.ValorMovimento - somaDosValoresDosLancamentos;
            if (diferencaDeCentavos != 0)
            {
                lancamentos.Last().ValorMovimento += diferencaDeCentavos;
                Produtos.Last().Valor += diferencaDeCentavos;
            }
            // The sorting covers every sheet passed in, including the first one, so the raw
            // material sheet is sorted and recalculated here once more.
            foreach (var fichaDeEstoque in fichasDeEstoqueDosProdutos)
            {
                var itensOrdenados = fichaDeEstoque.Itens.OrderBy(i => i.DataReferencia).ThenBy(i => i.Natureza).ThenBy(i => i.Id);
                fichaDeEstoque.Itens = itensOrdenados.ToList();
            }
            var falhasAoRecalcular = new StringBuilder();
            var eventos = new List<EventoBO>();
            // Every sheet is recalculated even after an earlier one fails. All failure messages
            // are then joined into a single exception, and no events are returned in that case.
            foreach (var fichaDeEstoque in fichasDeEstoqueDosProdutos)
            {
                try
                {
                    var eventosDoRecalculo = fichaDeEstoque.Recalcula();
                    if (eventosDoRecalculo.Any())
                    {
                        eventos.AddRange(eventosDoRecalculo);
                    }
                }
                catch (Exception ex)
                {
                    falhasAoRecalcular.AppendLine(ex.Message);
                }
            }
            if (falhasAoRecalcular.Length > 0)
            {
                throw new Exception(falhasAoRecalcular.ToString());
            }
            return eventos;
        }

        /// <summary>
        /// One output line of a run: the item, location, lot and quantity produced, plus its
        /// computed Valor.
        /// </summary>
        public class ProdutoBO : BasicBO
        {
            private int idBeneficiamento;
            private int idItemDeEstoque;
            private int idLocalDeArmazenagem;
            private string numeroDoLote;
            private decimal quantidade;
            private decimal quantidadeEmUnidadesBasicas;
            private decimal rendimento;
            private decimal valor;
            private ItemDeEstoqueBO itemDeEstoque;
            private LocalDeArmazenagemBO localDeArmazenagem;

            public int IdBeneficiamento
            {
                get => idBeneficiamento;
                set
                {
                    if (idBeneficiamento == value)
                    {
                        return;
                    }
                    idBeneficiamento = value;
                    OnPropertyChanged(ObservedProperty.IdBeneficiamento);
                }
            }

            public int IdLocalDeArmazenagem
            {
                get => idLocalDeArmazenagem;
                set
                {
                    if (idLocalDeArmazenagem == value)
                    {
                        return;
                    }
                    idLocalDeArmazenagem = value;
                    // The location is part of the stock key, so both are announced and the cached
                    // location is cleared.
                    OnPropertyChanged(ObservedProperty.LocalDeArmazenagem);
                    OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                    OnPropertyChanged(ObservedProperty.IdLocalDeArmazenagem);
                    localDeArmazenagem = null;
                }
            }

            public int IdItemDeEstoque
            {
                get => idItemDeEstoque;
                set
                {
                    if (idItemDeEstoque == value)
                    {
                        return;
                    }
                    idItemDeEstoque = value;
                    // Changing the item also announces LocalDeArmazenagem and the stock key, and
                    // clears the cached item.
                    OnPropertyChanged(ObservedProperty.ItemDeEstoque);
                    OnPropertyChanged(ObservedProperty.LocalDeArmazenagem);
                    OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                    OnPropertyChanged(ObservedProperty.IdItemDeEstoque);
                    itemDeEstoque = null;
                }
            }

            public string NumeroDoLote
            {
                get => numeroDoLote;
                set
                {
                    if (string.Equals(numeroDoLote, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    numeroDoLote = value;
                    // The lot is part of the stock key; the comparison is ordinal, as in the
                    // parent.
                    OnPropertyChanged(ObservedProperty.ChaveDeEstoque);
                    OnPropertyChanged(ObservedProperty.NumeroDoLote);
                }
            }

            public decimal Quantidade
            {
                get => quantidade;
                set
                {
                    if (decimal.Equals(quantidade, value))
                    {
                        return;
                    }
                    quantidade = value;
                    OnPropertyChanged(ObservedProperty.Quantidade);
                }
            }

            public decimal QuantidadeEmUnidadesBasicas
            {
                get => quantidadeEmUnidadesBasicas;
                set
                {
                    if (decimal.Equals(quantidadeEmUnidadesBasicas, value))
                    {
                        return;
                    }
                    quantidadeEmUnidadesBasicas = value;
                    OnPropertyChanged(ObservedProperty.QuantidadeEmUnidadesBasicas);
                }
            }

            public decimal Rendimento
            {
                get => rendimento;
                set
                {
                    if (decimal.Equals(rendimento, value))
                    {
                        return;
                    }
                    rendimento = value;
                    OnPropertyChanged(ObservedProperty.Rendimento);
                }
            }

            /// <summary>
            /// Set by geraEstoquesDeProdutos from the product's stock entry, including any cent
            /// adjustment. Contabiliza debits this amount.
            /// </summary>
            public decimal Valor
            {
                get => valor;
                set
                {
                    if (decimal.Equals(valor, value))
                    {
                        return;
                    }
                    valor = value;
                    OnPropertyChanged(ObservedProperty.Valor);
                }
            }


            public ItemDeEstoqueBO ItemDeEstoque
            {
                get
                {
                    if (itemDeEstoque != null)
                    {
                        return itemDeEstoque;
                    }
                    // Lazily loads and caches the item through the repository received from the
                    // parent run; an unknown id throws.
                    itemDeEstoque = repositorio.ItensDeEstoque.Consulta(idItemDeEstoque);
                    if (itemDeEstoque == null)
                    {
                        throw new Exception($"Item de estoque não cadastrado!");
                    }
                    itemDeEstoque.Repositorio = itemDeEstoque.Repositorio ?? repositorio;
                    return itemDeEstoque;
                }
            }

            public LocalDeArmazenagemBO LocalDeArmazenagem
            {
                get
                {
                    if (localDeArmazenagem != null)
                    {
                        return localDeArmazenagem;
                    }
                    localDeArmazenagem = repositorio.LocaisDeArmazenagem.ConsultaLocal(idLocalDeArmazenagem);
                    if (localDeArmazenagem == null)
                    {
                        // The error message reads ItemDeEstoque.Nome, which itself throws if the
                        // item is not registered, so that message replaces this one.
                        throw new Exception($"Local de armazenagem de {ItemDeEstoque.Nome} não cadastrado!");
                    }
                    localDeArmazenagem.Repositorio = localDeArmazenagem.Repositorio ?? repositorio;
                    return localDeArmazenagem;
                }
            }

            /// <summary>
            /// Same triple as the parent's key; ChavesDeEstoque compares it field by field to avoid
            /// duplicates.
            /// </summary>
            public FichaDeEstoqueBO.Chave ChaveDeEstoque => new FichaDeEstoqueBO.Chave { IdItemDeEstoque = IdItemDeEstoque, IdLocalDeArmazenagem = IdLocalDeArmazenagem, NumeroDoLote = NumeroDoLote };

            /// <summary>
            /// Handler subscribed in AdicionaProduto. It copies the parent's Id into
            /// IdBeneficiamento and the parent's Repositorio into this product when those
            /// properties change. Other notifications are ignored.
            /// </summary>
            public void BeneficiamentoChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Id":
                        IdBeneficiamento = (sender as BeneficiamentoBO).Id;
                        break;
                    case "Repositorio":
                        repositorio = (sender as BeneficiamentoBO).Repositorio;
                        break;
                }
            }
        }
    }
}
