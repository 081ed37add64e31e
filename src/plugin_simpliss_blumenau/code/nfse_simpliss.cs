//------------------------------------------------------------------------------
// Referência web do serviço NFS-e SimplISS de Blumenau (namespace nfse_simpliss),
// na forma que o wsdl.exe /fields escreve, só com os tipos e membros que o plug-in usa.
//------------------------------------------------------------------------------
namespace nfse_simpliss
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "BasicHttpBinding_INfseService", Namespace = "http://www.sistema.com.br/Sistema.Ws.Nfse")]
    public partial class NfseService : SoapHttpClientProtocol
    {
        /// <summary>
        /// SOAP client for the NFS-e service. Each public method hands its request object to
        /// SoapHttpClientProtocol.Invoke, which does three things: it serializes the object with
        /// XmlSerializer into a document-literal SOAP body, posts it to Url with the SOAPAction
        /// named in the method's attribute, and deserializes the reply into the matching response
        /// class. Calls are synchronous and block until the reply arrives or the timeout runs out.
        /// A SOAP fault is thrown as SoapException rather than returned.
        /// </summary>
        public NfseService()
        {
            // Url is a public property, so a caller can point the same proxy at another endpoint
            // after construction. Each call posts to whatever value Url holds when the method
            // runs.
            this.Url = "http://wsblumenau.simplissweb.com.br/nfseservice.svc";
        }

        /// <summary>
        /// Wrapped style puts a RecepcionarLoteRps wrapper element in RequestNamespace around the
        /// argument. The argument's element takes the C# parameter name, so renaming the parameter
        /// changes the XML sent. The result is read from the RecepcionarLoteRpsResult child named
        /// by the return attribute.
        /// </summary>
        [SoapDocumentMethod("http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/RecepcionarLoteRps", RequestNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", ResponseNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("RecepcionarLoteRpsResult")]
        public EnviarLoteRpsResposta RecepcionarLoteRps(EnviarLoteRpsEnvio EnviarLoteRpsEnvio)
        {
            // Invoke looks up this method's SOAP attributes by the name string, so the string must
            // stay equal to the C# method name. The request object is the only array entry.
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { EnviarLoteRpsEnvio });
            // Index 0 holds the return value. Casting null to a class type yields null, so callers
            // must check for null before reading Items.
            return ((EnviarLoteRpsResposta)(results[0]));
        }

        /// <summary>
        /// ConsultarLoteRpsEnvio carries a Protocolo string, the same element name that
        /// RecepcionarLoteRps can return in its Items.
        /// </summary>
        [SoapDocumentMethod("http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarLoteRps", RequestNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", ResponseNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ConsultarLoteRpsResult")]
        public ConsultarLoteRpsResposta ConsultarLoteRps(ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio)
        {
            // Same Invoke pattern as RecepcionarLoteRps: one request in, the result at index 0,
            // and possibly null after the cast.
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { ConsultarLoteRpsEnvio });
            return ((ConsultarLoteRpsResposta)(results[0]));
        }

        /// <summary>
        /// The reply holds either a single CompNfse or a message list, so callers test the type of
        /// Item.
        /// </summary>
        [SoapDocumentMethod("http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarNfseRps", RequestNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", ResponseNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ConsultarNfseRpsResult")]
        public ConsultarNfseRpsResposta ConsultarNfseRps(ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio)
        {
            object[] results = this.Invoke("ConsultarNfseRps", new object[] { ConsultarNfseRpsEnvio });
            return ((ConsultarNfseRpsResposta)(results[0]));
        }

        /// <summary>
        /// The request names a number range (Faixa) plus a Pagina string. The reply's ListaNfse
        /// carries any number of CompNfse entries.
        /// </summary>
        [SoapDocumentMethod("http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarNfseFaixa", RequestNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", ResponseNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ConsultarNfseFaixaResult")]
        public ConsultarNfseFaixaResposta ConsultarNfseFaixa(ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio)
        {
            object[] results = this.Invoke("ConsultarNfseFaixa", new object[] { ConsultarNfseFaixaEnvio });
            return ((ConsultarNfseFaixaResposta)(results[0]));
        }

        /// <summary>
        /// Unlike the other requests, CancelarNfseEnvio has no Signature of its own. The signature
        /// lives inside its Pedido.
        /// </summary>
        [SoapDocumentMethod("http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/CancelarNfse", RequestNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", ResponseNamespace = "http://www.sistema.com.br/Sistema.Ws.Nfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("CancelarNfseResult")]
        public CancelarNfseResposta CancelarNfse(CancelarNfseEnvio CancelarNfseEnvio)
        {
            object[] results = this.Invoke("CancelarNfse", new object[] { CancelarNfseEnvio });
            return ((CancelarNfseResposta)(results[0]));
        }
    }

    [XmlType(AnonymousType = true)]
    [XmlRoot(IsNullable = false)]
    public partial class GerarNfseEnvio
    {
        /// <summary>
        /// The root element carries no namespace of its own, while this Rps child is put in the
        /// ABRASF namespace explicitly.
        /// </summary>
        [XmlElement(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
        public tcDeclaracaoPrestacaoServico Rps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {
        /// <summary>
        /// XmlSerializer writes fields in declaration order, so InfDeclaracaoPrestacaoServico
        /// always precedes Signature. Moving either field changes the element order the server
        /// receives.
        /// </summary>
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
        /// <summary>
        /// XmlAnyElement keeps Signature as raw XML. A signature element in the xmldsig namespace
        /// is written as it is and read back untouched, and a null value leaves it out.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// DataType date writes only the year-month-day part. Any time of day is dropped on write
        /// and comes back as midnight on read.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        /// <summary>
        /// Written only when RegimeEspecialTributacaoSpecified is true. The flag itself never
        /// appears in the XML, and on read the serializer sets it when the element is present.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        /// <summary>
        /// OptanteSimplesNacional and IncentivoFiscal have no Specified flag, so both are always
        /// written, as 0 if never assigned.
        /// </summary>
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        /// <summary>
        /// An attribute holding a null string is left out, so Id appears only once it is set.
        /// </summary>
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps
    {
        /// <summary>
        /// Status has no flag and is always written. RpsSubstituido is a reference and is omitted
        /// while null.
        /// </summary>
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps
    {
        /// <summary>
        /// Numero and Serie are strings, so any leading zeros are written as given. Tipo is a
        /// signed byte written as its decimal value.
        /// </summary>
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        /// <summary>
        /// IssRetido, like ExigibilidadeISS below, has no flag and is always written, as 0 when
        /// unset.
        /// </summary>
        public sbyte IssRetido;
        /// <summary>
        /// Goes out only when ResponsavelRetencaoSpecified is true. The same rule holds for
        /// CodigoCnae, CodigoMunicipio and MunicipioIncidencia with their own flags.
        /// </summary>
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        /// <summary>
        /// CodigoCnae is an int, so any leading zeros of the code cannot be kept.
        /// </summary>
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        /// <summary>
        /// CodigoPais is controlled by ShouldSerializeCodigoPais rather than a flag. If a reply
        /// lacks the element, the field stays 0.
        /// </summary>
        public int CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;

        // CodigoPais é opcional: só vai quando o plug-in o preenche.
        public bool ShouldSerializeCodigoPais()
        {
            // XmlSerializer calls this before writing CodigoPais, so the value 0 suppresses the
            // element and any other value is written. An unset country and an explicit 0 therefore
            // cannot be told apart.
            return this.CodigoPais != 0;
        }
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos is the only value in this class with no Specified flag, so it is always
        /// written, as 0 if unset. Decimals go out with a dot and keep their scale: 10.50m is
        /// written as 10.50 and 10.5m as 10.5.
        /// </summary>
        public decimal ValorServicos;
        /// <summary>
        /// Every other value here needs its Specified flag set to true. Assigning the amount alone
        /// writes nothing for it.
        /// </summary>
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPrestador
    {
        /// <summary>
        /// Both members are optional on the wire: a null CpfCnpj or InscricaoMunicipal simply omits
        /// that element.
        /// </summary>
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj
    {
        /// <summary>
        /// The choice identifier picks the element name for the single string. For example,
        /// ItemElementName set to Cpf writes Item inside a Cpf element, and set to Cnpj writes it
        /// inside a Cnpj element. On read, the field records which of the two was present.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// Defaults to Cnpj, the enum's first member. A CPF stored in Item without setting this
        /// field therefore goes out as a Cnpj element.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// The serializer maps members to elements by name, so the member names must equal the element
    /// names in the XmlElement attributes that use them. IncludeInSchema=false keeps the enum out
    /// of generated schemas.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador
    {
        /// <summary>
        /// All four members are references and are omitted while null, so a tomador can be sent
        /// with only some of them filled.
        /// </summary>
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco
    {
        /// <summary>
        /// The string fields are omitted when null. Cep is a string, so any leading zeros survive.
        /// </summary>
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        /// <summary>
        /// CodigoMunicipio and CodigoPais are written only when their Specified flags are true.
        /// When a reply carries them, reading sets the flags.
        /// </summary>
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        public int CodigoPais;
        [XmlIgnore]
        public bool CodigoPaisSpecified;
        public string Cep;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosIntermediario
    {
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosPrestador
    {
        /// <summary>
        /// Only Endereco is mapped. The serializer skips other child elements of a received
        /// Prestador, so their data is not kept.
        /// </summary>
        public tcEndereco Endereco;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// QuantidadeRps is not derived from ListaRps; the caller sets it. For example, a list of
        /// three declarations with QuantidadeRps left at 0 still writes 0.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// XmlArrayItem writes a ListaRps element holding one Rps element per entry. A null array
        /// omits ListaRps entirely.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        [XmlAttribute]
        public string Id;
        /// <summary>
        /// Written as a lowercase versao attribute, and only when it is not null.
        /// </summary>
        [XmlAttribute]
        public string versao;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsEnvio
    {
        /// <summary>
        /// XmlRoot lets this class be serialized on its own as an EnviarLoteRpsEnvio element in the
        /// ABRASF namespace. Inside the SOAP call, the element name comes from the
        /// RecepcionarLoteRps parameter instead.
        /// </summary>
        public tcLoteRps LoteRps;
        /// <summary>
        /// Signature follows LoteRps, so a lot-level signature sits after the lot, apart from the
        /// per-declaration signatures in tcDeclaracaoPrestacaoServico.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsResposta
    {
        /// <summary>
        /// NumeroLote and Protocolo are both strings, so only the choice identifier tells them
        /// apart. DataRecebimento is read as a DateTime, and ListaMensagemRetorno arrives as its
        /// own class.
        /// </summary>
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("ListaMensagemRetorno", typeof(EnviarLoteRpsRespostaListaMensagemRetorno))]
        [XmlElement("NumeroLote", typeof(string))]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        /// <summary>
        /// Parallel to Items: ItemsElementName[i] names the element that Items[i] came from. For
        /// example, to read the protocol, find the index where this holds Protocolo and cast Items
        /// at that index to string.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    /// <summary>
    /// Member names must match the four XmlElement names on Items, because the serializer pairs
    /// them by name.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        DataRecebimento,
        ListaMensagemRetorno,
        NumeroLote,
        Protocolo,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetorno
    {
        /// <summary>
        /// All three fields are plain strings and are null when the reply omits them.
        /// </summary>
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class EnviarLoteRpsRespostaListaMensagemRetorno
    {
        /// <summary>
        /// XmlElement on an array writes no inner wrapper, so each MensagemRetorno sits directly
        /// inside ListaMensagemRetorno.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class GerarNfseRespostaListaMensagemRetorno
    {
        /// <summary>
        /// Same shape as the other message-list classes, but it is a distinct type, so a type test
        /// for one does not match the others.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsEnvio
    {
        /// <summary>
        /// Prestador and Protocolo are written in this order, followed by an optional raw
        /// Signature.
        /// </summary>
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// Situacao is always read as a number. If the element is missing, it stays 0.
        /// </summary>
        public sbyte Situacao;
        /// <summary>
        /// Item is either a ConsultarLoteRpsRespostaListaMensagemRetorno or a
        /// ConsultarLoteRpsRespostaListaNfse, distinguished by type. It is null when neither
        /// element came back.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ConsultarLoteRpsRespostaListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarLoteRpsRespostaListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarLoteRpsRespostaListaNfse
    {
        /// <summary>
        /// Flat array: one CompNfse element per entry, with no extra wrapper inside ListaNfse.
        /// </summary>
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCompNfse
    {
        /// <summary>
        /// Reaching a note number follows Item, then CompNfse[i].Nfse.InfNfse.Numero. Any link in
        /// that path can be null.
        /// </summary>
        public tcNfse Nfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfNfse
    {
        /// <summary>
        /// Numero and CodigoVerificacao are kept as strings, exactly as the server sent them.
        /// </summary>
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// Without a date DataType, DataEmissao is read as a full date-time, unlike the date-only
        /// fields of the declaration.
        /// </summary>
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        /// <summary>
        /// ValorCreditoSpecified turns true on read only when the element was present, which
        /// separates a missing value from a real 0.
        /// </summary>
        public decimal ValorCredito;
        [XmlIgnore]
        public bool ValorCreditoSpecified;
        public tcDadosPrestador Prestador;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        /// <summary>
        /// The declaration comes back inside the note, and its Signature is captured as raw XML
        /// through tcDeclaracaoPrestacaoServico.
        /// </summary>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresNfse
    {
        /// <summary>
        /// BaseCalculo, Aliquota and ValorIss count only when their flags are true.
        /// ValorLiquidoNfse has no flag and reads as 0 when absent.
        /// </summary>
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoOrgaoGerador
    {
        /// <summary>
        /// CodigoMunicipio is an int, read as 0 if the element is missing.
        /// </summary>
        public int CodigoMunicipio;
        public string Uf;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsEnvio
    {
        /// <summary>
        /// IdentificacaoRps goes before Prestador in the request, and an optional raw Signature
        /// follows both.
        /// </summary>
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// Unlike ConsultarLoteRpsResposta, a match here is a single tcCompNfse, not a list. A
        /// failure arrives as a ConsultarNfseRpsRespostaListaMensagemRetorno.
        /// </summary>
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ConsultarNfseRpsRespostaListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseRpsRespostaListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        /// <summary>
        /// Faixa holds the first and last note numbers as strings. Pagina is also a string and is
        /// omitted when null.
        /// </summary>
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public string Pagina;
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaResposta
    {
        /// <summary>
        /// The message list here reuses ConsultarNfseRpsRespostaListaMensagemRetorno, so a type
        /// test for errors must use that class.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ConsultarNfseRpsRespostaListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
        public object Item;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento
    {
        /// <summary>
        /// Signature comes after InfPedidoCancelamento inside Pedido, so a cancellation signature
        /// is attached at this level, not on CancelarNfseEnvio.
        /// </summary>
        public tcInfPedidoCancelamento InfPedidoCancelamento;
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// CodigoCancelamento is a string, written only when it is not null.
        /// </summary>
        public string CodigoCancelamento;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse
    {
        /// <summary>
        /// CodigoMunicipio has no flag and is always written, as 0 if unset. The other three
        /// members are omitted while null.
        /// </summary>
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseResposta
    {
        /// <summary>
        /// Item is either a CancelarNfseRespostaListaMensagemRetorno or a tcCancelamentoNfse read
        /// from RetCancelamento, told apart by type.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(CancelarNfseRespostaListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(tcCancelamentoNfse))]
        public object Item;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class CancelarNfseRespostaListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcConfirmacaoCancelamento
    {
        /// <summary>
        /// The confirmation echoes the Pedido that was sent. DataHoraCancelamento is read as a full
        /// date-time.
        /// </summary>
        public tcPedidoCancelamento Pedido;
        public DateTime DataHoraCancelamento;
    }
}
