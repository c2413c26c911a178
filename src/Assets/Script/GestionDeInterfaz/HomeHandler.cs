/*
 * Fills the home screen with the logged-in collaborator's data and a live clock. The clock label
 * is rewritten from DateTime.Now every frame. Landing first sets DataManager's current branch from
 * the credentials' branch id, then copies id, role, name, branch and plaza into the labels. The
 * branch must be assigned before MostrarCredenciales reads sucursalActual.
 */
using System;
using TMPro;
using UnityEngine;

public class HomeHandler : MonoBehaviour
{
    public TMP_Text IdCliente;
    public TMP_Text Cargo;
    public TMP_Text Sucursal;
    public TMP_Text PlazaActual;
    public TMP_Text FechaYHora;
    public TMP_Text Nombre;
    private DateTime fechaActual;

    public TMP_Text versionText; // ← Asignar en el Inspector

    void Start()
    {
        RefrescarHora();
        if (versionText != null)
        {
            versionText.text = "Version: " + Application.version;
        }
        else
        {
            Debug.LogWarning("El campo versionText no está asignado.");
        }
    }

    public void Landing()
    {
        // Must run before MostrarCredenciales, which reads sucursalActual for both the branch and
        // the plaza labels.
        DataManager.Instance.AsignarSucursal(DataManager.Instance.Credenciales.id_sucursal);
        MostrarCredenciales();
    }


    void Update()
    {
        RefrescarHora();
    }


    public void RefrescarHora()
    {
        this.fechaActual = DateTime.Now;
        FechaYHora.text = "Hora : "+fechaActual.ToString();
    }
    public void MostrarCredenciales()
    {
        CredencialesColaborador datos = DataManager.Instance.Credenciales;
        if (datos != null)
        {
            IdCliente.text = "Id : " + datos.id.ToString();
            Cargo.text = "Cargo : " + datos.cargo.ToString();
            Sucursal.text = "Sucursal : " + DataManager.Instance.sucursalActual.Nombre;
            PlazaActual.text = "Plaza : " + DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(DataManager.Instance.sucursalActual.id);
            Nombre.text = "Nombre : " + datos.nombre.ToString();
        }
    }
}
