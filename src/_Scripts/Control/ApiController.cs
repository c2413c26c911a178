/*
 * Reads and changes stock, provider and discount data on a backend. Each operation pairs a public
 * method that starts a coroutine with an IEnumerator that builds a request through
 * CreateRequestData from DEFAULT_API plus an endpoint path, waits on SendWebRequest and parses the
 * body with SimpleJSON. A reply counts as successful only when its success field reads true. List
 * results are then rebuilt into collections on the shared DataManager.Instance, and an event such
 * as StockRotacionRecibido is raised so listeners can read the new data. Errors usually reach the
 * user through the Modal event, and every request is disposed in a finally block.
 */
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static DataManager;
using static SerializerHelper;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Posts the product and branch ids and replaces DataManager.Instance.stockProductoConsultado
    /// with the returned rows, then raises StockRotacionRecibido. Its parsing and failure handling
    /// match the location-filtered variant below, which differs only in endpoint, payload and modal
    /// text.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string url = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL;

        var payload = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        UnityWebRequest stockRequest = CreateRequestData(url, RequestType.POST, payload);
        // The send happens outside the try because C# does not allow yield return inside a try
        // block that has a catch clause. The coroutine resumes here once the request completes.
        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        try
        {
            JSONNode response = JSON.Parse(jsonResponse);

            // The list is cleared before the success check. A failed reply therefore leaves it
            // empty rather than holding the previous product's stock, and an exception inside the
            // loop leaves only the rows added before it.
            DataManager.Instance.stockProductoConsultado.Clear();

            // AsBool reads false when the field is missing or not true, so any reply without an
            // explicit success value of true takes this branch.
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Modal.Raise((string)response["error"]);

                // Leaving the iterator with yield break still runs the finally block, so the
                // request is disposed on this path as well.
                yield break;
            }

            JSONArray stockArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode stockNode in stockArray)
            {
                DataManager.Instance.stockProductoConsultado.Add(ConvertirJSONAStockResultado(stockNode));
            }

            // OffCargaScreen is raised only on the failure paths of this method. A successful
            // query does not raise it here.
            StockRotacionRecibido.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al asginar stock: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }

    /// <summary>
    /// StartCoroutine ties the request to this MonoBehaviour. Deactivating or destroying its
    /// GameObject stops the coroutine before the reply is handled.
    /// </summary>
    public void ObtenerStockPorProductoYSucursalYUbicacion(int idProducto, int idSucursal, int idUbicacionStock)
    {
        StartCoroutine(ObtenerStockPorProductoYSucursalYUbicacionAPI(idProducto, idSucursal, idUbicacionStock));
    }

    /// <summary>
    /// Follows the same flow as the product-and-branch query, with a location id added to the
    /// payload. Results land in the same stockProductoConsultado list and raise the same
    /// StockRotacionRecibido event, so a listener cannot tell which of the two queries filled it.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalYUbicacionAPI(int idProducto, int idSucursal, int idUbicacionStock)
    {
        string url = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION;

        IdProductoSucursalUbicacionViewModel payload = new IdProductoSucursalUbicacionViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal,
            IdUbicacionStock = idUbicacionStock
        };

        UnityWebRequest stockRequest = CreateRequestData(url, RequestType.POST, payload);
        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        try
        {
            JSONNode response = JSON.Parse(jsonResponse);

            // Clearing before the success check empties the list on a failed reply, as in the
            // product-and-branch query.
            DataManager.Instance.stockProductoConsultado.Clear();

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Modal.Raise((string)response["error"]);

                yield break;
            }

            JSONArray stockArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode stockNode in stockArray)
            {
                DataManager.Instance.stockProductoConsultado.Add(ConvertirJSONAStockResultado(stockNode));
            }

            StockRotacionRecibido.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error al obtener stock: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
        }
    }


    /// <summary>
    /// Maps one stock JSON object to a StockResultado. Members read only with AsInt come out as 0
    /// when absent or non-numeric. Only the nullable ints and the strings keep a missing or JSON
    /// null value as null. For example, idDocumento set to null gives IdDocumento null, while a
    /// missing idSucursal gives 0.
    /// </summary>
    private StockResultado ConvertirJSONAStockResultado(JSONNode stockNode)
    {
        // DateTime.Parse uses the current culture and throws when fechaModificacion is absent or
        // unparseable. That exception escapes to the caller's catch, which stops the whole list
        // load with a modal.
        return new StockResultado
        {
            Id = stockNode["id"].AsInt,
            IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
            UbicacionStockNombre = stockNode["ubicacionStockNombre"] != null && !stockNode["ubicacionStockNombre"].IsNull ? stockNode["ubicacionStockNombre"].Value : null,
            IdProducto = stockNode["idProducto"].AsInt,
            IdSucursal = stockNode["idSucursal"].AsInt,
            Cantidad = stockNode["cantidad"].AsInt,
            StockCritico = stockNode["stockCritico"].AsInt,
            FechaModificacion = DateTime.Parse((string)stockNode["fechaModificacion"]),
            CantidadModificada = stockNode["cantidadModificada"].AsInt,
            CantidadAnterior = stockNode["cantidadAnterior"].AsInt,
            IdTipoOperacion = stockNode["idTipoOperacion"].AsInt,
            NombreOperacion = stockNode["nombreOperacion"] != null && !stockNode["nombreOperacion"].IsNull ? stockNode["nombreOperacion"].Value : null,
            IdDocumento = stockNode["idDocumento"] != null && !stockNode["idDocumento"].IsNull ? stockNode["idDocumento"].AsInt : (int?)null,
            NumeroDocumento = stockNode["numeroDocumento"] != null && !stockNode["numeroDocumento"].IsNull ? stockNode["numeroDocumento"].AsInt : (int?)null,
            NombreDocumento = stockNode["nombreDocumento"] != null && !stockNode["nombreDocumento"].IsNull ? stockNode["nombreDocumento"].Value : null,
            IdColaborador = stockNode["idColaborador"] != null && !stockNode["idColaborador"].IsNull ? stockNode["idColaborador"].AsInt : (int?)null,
            Comentario = stockNode["comentario"] != null && !stockNode["comentario"].IsNull ? stockNode["comentario"].Value : null
        };
    }

    /// <summary>
    /// Starts a batch stock update. Success raises StockModificacionOAltaExitoso and does not
    /// reload any stock list.
    /// </summary>
    public void ActualizarStockMultiple(ListaStockParaActualizarViewModel model)
    {
        StartCoroutine(ActualizarStockMultipleAPI(model));
    }
    
    /// <summary>
    /// Nothing from the reply is stored; only the success flag decides which branch runs.
    /// </summary>
    private IEnumerator ActualizarStockMultipleAPI(ListaStockParaActualizarViewModel model)
    {
        string url = DEFAULT_API + ACTUALIZAR_STOCK_MULTIPLE;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONNode response = JSON.Parse(jsonResponse);

            // On a success value of false, the method only hides the loading screen and logs a
            // warning. No modal is shown, unlike the exception path below.
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Debug.LogWarning("Problema al Actualizar Stock");
            }
            else
            {
                StockModificacionOAltaExitoso.Raise();

                Debug.LogWarning("StockActualziadoExitosamente");

            }
        }
        catch(Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            // Concatenating the exception itself puts its full text, including type and stack
            // trace, into the modal rather than only Message.
            Modal.Raise("Error " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts the query for the providers linked to one product.
    /// </summary>
    public void TraerProveedoresPorProducto(int idProducto)
    {
        StartCoroutine(TraerProveedoresPorProductoAPI(idProducto));
    }

    /// <summary>
    /// Posts the product id and fills DataManager.Instance.proveedoresProductoConsultados with
    /// provider ids, then raises ListaProveedoresProductoRecibida.
    /// </summary>
    private IEnumerator TraerProveedoresPorProductoAPI(int idProducto)
    {
        string url = DEFAULT_API + GET_PROVEEDORES_POR_PRODUCTO;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, new IdProductoViewModel() { IdProducto = idProducto });

        yield return request.SendWebRequest();

        // The list is cleared before the try, right after the response arrives. It is therefore
        // empty after every failure, including an unparseable body.
        DataManager.Instance.proveedoresProductoConsultados.Clear();

        try
        {
            JSONNode response = JSON.Parse(request.downloadHandler.text);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Modal.Raise((string)response["error"]);

                yield break;
            }

            // Here objetoGenerico is a flat array of ids rather than objects. For example, [3, 7]
            // adds 3 and then 7.
            JSONArray arrayProveedor = response["objetoGenerico"].AsArray;

            foreach (JSONNode nodeProveedor in arrayProveedor)
            {
                // Each element is read directly with AsInt, so a non-numeric entry is stored as 0.
                int idProveedor = nodeProveedor.AsInt;

                DataManager.Instance.proveedoresProductoConsultados.Add(idProveedor);

            }

            ListaProveedoresProductoRecibida.Raise();

            Debug.Log("Rescate de IDs de Proveedores Exitoso");
        }
        catch(Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts creating or updating a provider from the given view model.
    /// </summary>
    public void AgregarOModificarProveedor(AgregarOModificarProveedorViewModel viewModel)
    {
        StartCoroutine(AgregarOModificarProveedorAPI(viewModel));
    }
    
    /// <summary>
    /// Success only raises ProveedorModificacionOAltaExitoso. The provider list in DataManager is
    /// not reloaded by this method; ListarProveedores does that.
    /// </summary>
    private IEnumerator AgregarOModificarProveedorAPI(AgregarOModificarProveedorViewModel viewModel)
    {
        string url = DEFAULT_API + POST_AGREGAR_O_MODIFICAR_PROVEEDOR;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);

        yield return request.SendWebRequest();

        try
        {
            JSONNode response = JSON.Parse(request.downloadHandler.text);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Modal.Raise((string)response["error"]);

                yield break;
            }

            ProveedorModificacionOAltaExitoso.Raise();

            Debug.Log("Alta o Modificación del Proveedor Exitoso");
        }
        catch(Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts a full reload of the provider list.
    /// </summary>
    public void ListarProveedores()
    {
        StartCoroutine(TraerTodosLosProveedoresAPI());
    }
    /// <summary>
    /// Uses a GET with no body and rebuilds DataManager.Instance.proveedores from the reply.
    /// </summary>
    private IEnumerator TraerTodosLosProveedoresAPI()
    {
        string url = DEFAULT_API + GET_PROVEEDORES;

        UnityWebRequest request = CreateRequestData(url, RequestType.GET, null);

        yield return request.SendWebRequest();

        // Cleared before parsing, so any failure leaves the provider list empty.
        DataManager.Instance.proveedores.Clear();

        try
        {
            JSONNode response = JSON.Parse(request.downloadHandler.text);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();

                Modal.Raise((string)response["error"]);

                yield break;
            }

            JSONArray arrayProveedor = response["objetoGenerico"].AsArray;

            foreach (JSONNode proveedor in arrayProveedor)
            {
                // IdProductosProveedor stays null, not an empty list, when the key is absent or
                // not an array. Code reading it must handle both null and empty.
                List<int> idProductosProveedor = null;
                if (proveedor["idProductosProveedor"] != null && proveedor["idProductosProveedor"].IsArray)
                {
                    idProductosProveedor = new List<int>();
                    var idProductosArray = proveedor["idProductosProveedor"].AsArray;

                    foreach (JSONNode idProducto in idProductosArray)
                    {
                        idProductosProveedor.Add(idProducto.AsInt);
                    }
                }

                // The nested JSON maps one-to-one onto Empresa, Direccion and Contacto. For
                // example, empresa.direccion.comuna becomes Empresa.direccion.comuna. Estado comes
                // from AsBool, so a missing value reads false.
                var proveedorInstance = new Proveedor
                {
                    Id = proveedor["id"].AsInt,
                    Empresa = new Empresa
                    {
                        rut_empresa = (string)proveedor["empresa"]["rut_empresa"],
                        razon_social = (string)proveedor["empresa"]["razon_social"],
                        giro = (string)proveedor["empresa"]["giro"],
                        direccion = new Direccion
                        {
                            direccion = (string)proveedor["empresa"]["direccion"]["direccion"],
                            comuna = (string)proveedor["empresa"]["direccion"]["comuna"],
                            ciudad = (string)proveedor["empresa"]["direccion"]["ciudad"]
                        },
                        contacto = new Contacto
                        {
                            telefono_principal = (string)proveedor["empresa"]["contacto"]["telefono_principal"],
                            telefono_secundario = (string)proveedor["empresa"]["contacto"]["telefono_secundario"],
                            email = (string)proveedor["empresa"]["contacto"]["email"]
                        }
                    },
                    IdProductosProveedor = idProductosProveedor,
                    Estado = proveedor["estado"].AsBool
                };

                DataManager.Instance.proveedores.Add(proveedorInstance);
            }

            // This method hides the loading screen itself before announcing the list, unlike the
            // stock queries.
            OffCargaScreen.Raise();

            ListaProveedoresRecibida.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex);
        }
        finally
        {
            // CompletarTarea runs on every outcome, including the yield break after a success
            // value of false and the exception path. DataManager is therefore notified on each
            // path.
            DataManager.Instance.CompletarTarea();
            request.Dispose();
        }
    }

    /// <summary>
    /// Starts loading the branch's active discounts.
    /// </summary>
    public void ObtenerDescuentosActivosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Fills DataManager.Instance.descuentosSucursal and raises DescuentosSucursalRecibidos. Its
    /// URL comes from a literal path joined to DEFAULT_API rather than from a shared endpoint
    /// constant.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorSucursalAPI(int idSucursal)
    {
        string url = DEFAULT_API + "/api/Descuento/ObtenerDescuentosActivosPorSucursal";

        IdSucursalViewModel viewModel = new IdSucursalViewModel()
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            // If the parsed root is not a JSON object, this cast or the indexing after it throws,
            // and the catch reports it in the modal.
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                // No OffCargaScreen is raised here, because the finally below raises it on every
                // exit from the try, this yield break included.
                Modal.Raise((string)response["error"]);
                yield break;
            }

            // The list is cleared only after a successful reply, so a failure keeps the previously
            // loaded discounts. The stock and provider lists above are emptied first instead.
            DataManager.Instance.descuentosSucursal.Clear();

            JSONArray descuentosArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode descuentoNode in descuentosArray)
            {
                // Start and end dates become null when their JSON value is null, such as an
                // open-ended discount with sinTermino true. FechaModificacion is read without that
                // check. PorcentajeDescuento is taken as the float sent by the server, with no
                // scaling.
                Descuento descuento = new Descuento
                {
                    Id = descuentoNode["id"].AsInt,
                    IdSucursal = descuentoNode["idSucursal"].AsInt,
                    FechaInicio = descuentoNode["fechaInicio"].IsNull ? default(DateTime?) : descuentoNode["fechaInicio"].AsDateTime,
                    FechaTermino = descuentoNode["fechaTermino"].IsNull ? default(DateTime?) : descuentoNode["fechaTermino"].AsDateTime,
                    FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime,
                    SinTermino = descuentoNode["sinTermino"].AsBool,
                    NombreDescuento = (string)descuentoNode["nombreDescuento"],
                    Estado = descuentoNode["estado"].AsBool,
                    PorcentajeDescuento = descuentoNode["porcentajeDescuento"].AsFloat
                };

                DataManager.Instance.descuentosSucursal.Add(descuento);
            }

            DescuentosSucursalRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al obtener los descuentos activos por sucursal: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts creating a branch-level discount from the given view model.
    /// </summary>
    public void CrearDescuentoSucursal(ViewModelDescuentoSucursal model)
    {
        StartCoroutine(CrearDescuentoSucursalAPI(model));
    }

    /// <summary>
    /// Like the other discount calls, this method hides the loading screen in finally, so the
    /// loading screen is hidden whether the call succeeds, fails or throws.
    /// </summary>
    public IEnumerator CrearDescuentoSucursalAPI(ViewModelDescuentoSucursal model)
    {
        string url = DEFAULT_API + ALTA_DESCUENTO_SUCURSAL;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            // The server's mensaje text is shown first, then DescuentoSucursalCreacionExitosa is
            // raised. Listeners therefore run after the modal has been requested.
            Modal.Raise((string)response["mensaje"]);
            DescuentoSucursalCreacionExitosa.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con la sucursal: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts creating a discount tied to a product.
    /// </summary>
    public void CrearDescuentoYRelacionarProducto(CrearDescuentoYRelacionarProductoViewModel model)
    {
        StartCoroutine(CrearDescuentoYRelacionarProductoAPI(model));
    }

    /// <summary>
    /// Same flow as the branch discount creation, but posted to ALTA_DESCUENTO_PRODUCTO. Success
    /// shows mensaje and raises DescuentoProductoCreacionOModificacionExitoso.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarProductoAPI(CrearDescuentoYRelacionarProductoViewModel model)
    {
        string url = DEFAULT_API + ALTA_DESCUENTO_PRODUCTO;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            Modal.Raise((string)response["mensaje"]);
            DescuentoProductoCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con el producto: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts creating a discount tied to a service.
    /// </summary>
    public void CrearDescuentoYRelacionarServicio(CrearDescuentoYRelacionarServicioViewModel model)
    {
        StartCoroutine(CrearDescuentoYRelacionarServicioAPI(model));
    }

    /// <summary>
    /// Mirrors the product variant, posting to ALTA_DESCUENTO_SERVICIO. Success raises
    /// DescuentoServicioCreacionOModificacionExitoso.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarServicioAPI(CrearDescuentoYRelacionarServicioViewModel model)
    {
        string url = DEFAULT_API + ALTA_DESCUENTO_SERVICIO;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            Modal.Raise((string)response["mensaje"]);
            DescuentoServicioCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con el servicio: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }



    /// <summary>
    /// Starts sending a whole Descuento object for creation or update.
    /// </summary>
    public void CrearOModificarDescuento(Descuento model)
    {
        StartCoroutine(CrearOModificarDescuentoAPI(model));
    }

    /// <summary>
    /// This method does not choose between create and update. The model is posted unchanged to
    /// ALTA_DESCUENTO, and success raises DescuentoCreacionOModificacionExitoso after the server
    /// message.
    /// </summary>
    public IEnumerator CrearOModificarDescuentoAPI(Descuento model)
    {
        string url = DEFAULT_API + ALTA_DESCUENTO;

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            Modal.Raise((string)response["mensaje"]);
            DescuentoCreacionOModificacionExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al crear/modificar descuento: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts the removal of one discount by id.
    /// </summary>
    public void DarBajaDescuento(int idDescuento)
    {
        StartCoroutine(DarBajaDescuentoAPI(idDescuento));
    }

    /// <summary>
    /// Wraps the id in IdDescuentoViewModel and posts it to BAJA_DESCUENTO. Success shows the
    /// server message and raises DescuentoBajaExitosa; no discount list is reloaded here.
    /// </summary>
    public IEnumerator DarBajaDescuentoAPI(int idDescuento)
    {
        string url = DEFAULT_API + BAJA_DESCUENTO;

        IdDescuentoViewModel viewModel = new IdDescuentoViewModel()
        {
            IdDescuento = idDescuento
        };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            Modal.Raise((string)response["mensaje"]);
            DescuentoBajaExitosa.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al dar de baja el descuento: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts loading the active product discounts of one branch.
    /// </summary>
    public void ObtenerDescuentosProductosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosProductosPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Fills DataManager.Instance.descuentosProductos with one entry per discount-product link,
    /// then raises DescuentosProductosRecibidos.
    /// </summary>
    public IEnumerator ObtenerDescuentosProductosPorSucursalAPI(int idSucursal)
    {
        string url = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS;
        IdSucursalViewModel viewModel = new IdSucursalViewModel() { IdSucursal = idSucursal };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            // Cleared only after a success value of true, so a failed reply keeps the earlier
            // list.
            DataManager.Instance.descuentosProductos.Clear();
            JSONArray descuentosArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode descuentoNode in descuentosArray)
            {
                // Each entry combines discount and product data. Both dates are read without an
                // IsNull check, unlike the branch discount list.
                DescuentoProductoViewModel descuento = new DescuentoProductoViewModel
                {
                    IdDescuentoProducto = descuentoNode["idDescuentoProducto"].AsInt,
                    IdDescuento = descuentoNode["idDescuento"].AsInt,
                    NombreDescuento = (string)descuentoNode["nombreDescuento"],
                    PorcentajeDescuento = descuentoNode["porcentajeDescuento"].AsFloat,
                    FechaInicio = descuentoNode["fechaInicio"].AsDateTime,
                    FechaTermino = descuentoNode["fechaTermino"].AsDateTime,
                    IdProducto = descuentoNode["idProducto"].AsInt,
                    NombreProducto = (string)descuentoNode["nombreProducto"],
                    DescripcionProducto = (string)descuentoNode["descripcionProducto"]
                };

                DataManager.Instance.descuentosProductos.Add(descuento);
            }

            DescuentosProductosRecibidos.Raise();
        }
        catch (Exception)
        {
            // The exception details are discarded; the user sees only a fixed retry message.
            Modal.Raise("Error al obtener descuentos de productos, por favor reintente la operacion.");
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts loading the active service discounts of one branch.
    /// </summary>
    public void ObtenerDescuentosServiciosPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosServiciosPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Fills DataManager.Instance.descuentosServicios and raises DescuentosServiciosRecibidos, with
    /// the same clear-after-success rule as the product list.
    /// </summary>
    public IEnumerator ObtenerDescuentosServiciosPorSucursalAPI(int idSucursal)
    {
        string url = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS;
        IdSucursalViewModel viewModel = new IdSucursalViewModel() { IdSucursal = idSucursal };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            DataManager.Instance.descuentosServicios.Clear();
            JSONArray descuentosArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode descuentoNode in descuentosArray)
            {
                // This reply is read with snake_case keys such as id_descuento_servicio, while the
                // product list uses camelCase. A key named differently from the server's yields 0
                // or null instead of failing.
                DescuentoServicioViewModel descuento = new DescuentoServicioViewModel
                {
                    IdDescuentoServicio = descuentoNode["id_descuento_servicio"].AsInt,
                    IdDescuento = descuentoNode["id_descuento"].AsInt,
                    NombreDescuento = (string)descuentoNode["nombre_descuento"],
                    PorcentajeDescuento = descuentoNode["porcentaje_descuento"].AsFloat,
                    FechaInicio = descuentoNode["fecha_inicio"].AsDateTime,
                    FechaTermino = descuentoNode["fecha_termino"].AsDateTime,
                    IdServicio = descuentoNode["id_servicio"].AsInt,
                    NombreServicio = (string)descuentoNode["nombre_servicio"],
                    DescripcionServicio = (string)descuentoNode["descripcion_servicio"]
                };

                DataManager.Instance.descuentosServicios.Add(descuento);
            }

            DescuentosServiciosRecibidos.Raise();
        }
        catch (Exception)
        {
            // As in the product list, only a fixed retry message reaches the user.
            Modal.Raise("Error al obtener descuentos de servicios, por favor reintente la operacion.");
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts loading the active discounts of one product in one branch.
    /// </summary>
    public void ObtenerDescuentosActivosPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Fills DataManager.Instance.descuentosProductosParticular and raises
    /// DescuentosProductosParticularRecibidos.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string url = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR;

        DescuentoProductoSucursalViewModel viewModel = new DescuentoProductoSucursalViewModel()
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(url, RequestType.POST, viewModel);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(jsonResponse);

            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            // Cleared only after a successful reply, so a failure keeps the discounts of the
            // previously queried product.
            DataManager.Instance.descuentosProductosParticular.Clear();

            JSONArray descuentosArray = response["objetoGenerico"].AsArray;

            foreach (JSONNode descuentoNode in descuentosArray)
            {
                // Unlike the branch-wide product list, each entry carries SinTermino and
                // FechaModificacion but no product name or description. The dates are still read
                // without an IsNull check.
                DescuentoActivoProductoViewModel descuento = new DescuentoActivoProductoViewModel
                {
                    IdDescuentoProducto = descuentoNode["idDescuentoProducto"].AsInt,
                    IdDescuento = descuentoNode["idDescuento"].AsInt,
                    NombreDescuento = (string)descuentoNode["nombreDescuento"],
                    PorcentajeDescuento = descuentoNode["procentajeDescuento"].AsFloat,
                    FechaInicio = descuentoNode["fechaInicio"].AsDateTime,
                    FechaTermino = descuentoNode["fechaTermino"].AsDateTime,
                    SinTermino = descuentoNode["sinTermino"].AsBool,
                    FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime
                };

                DataManager.Instance.descuentosProductosParticular.Add(descuento);
            }

            DescuentosProductosParticularRecibidos.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al obtener descuentos activos por producto y sucursal: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    /// <summary>
    /// Starts the active discount query for one service in one branch, the service counterpart of
    /// ObtenerDescuentosActivosPorProductoYSucursal.
    /// </summary>
    public void ObtenerDescuentosActivosPorServicioYSucursal(int idServicio, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorServicioYSucursalAPI(idServicio, idSucursal));
    }

}
