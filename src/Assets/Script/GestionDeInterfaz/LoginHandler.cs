using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginHandler : MonoBehaviour
{
    LoginClientViewModel ColaboradorLogin = new LoginClientViewModel();
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo Password_field;

    private string warning;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;


    [SerializeField] private TMP_InputField passwordInputField; // Referencia al campo de contraseña
    [SerializeField] private Toggle showPasswordToggle;       // Referencia al toggle

    const string LastRutKey = "LastValidRut"; // Clave para guardar el último RUT válido




    private void OnEnable()
    {
        // Configurar el toggle y el evento para cambiar la visibilidad de la contraseña
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Password;
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);

        // This pre-fills the RUT that was last validated, on this device or in ModalAdmin, since
        // both use the same key.
        if (PlayerPrefs.HasKey(LastRutKey))
        {
            string savedRut = PlayerPrefs.GetString(LastRutKey);
            Rut_field.SetInput(savedRut);
        }
    }

    private void OnDisable()
    {
        showPasswordToggle.onValueChanged.RemoveListener(OnToggleValueChanged);
    }

    void Update()
    {
        // The check runs every frame while this object is enabled, so each Return press starts a
        // new login attempt. Keypad Enter is not handled.
        if (Input.GetKeyDown(KeyCode.Return)) //Enter del teclado normal
        {
            Login();
        }
    }

    /// <summary>
    /// Fills ColaboradorLogin and builds the warning list. Each failed check appends an item that
    /// ends in a comma.
    /// </summary>
    public bool valdiarLogin()
    {

        bool bandera = true;
        warning = "Revisar los siguientes valores : ";


        string rut = Rut_field.GetInput();
        string password = Password_field.GetInput();

        if (rut != "" && Rut.ValidaRut(rut))
        {
            ColaboradorLogin.rut = rut;
            // The RUT is saved as soon as it passes the format check, even if the server later
            // rejects the login.
            PlayerPrefs.SetString(LastRutKey, rut);
            PlayerPrefs.Save();
        }
        else
        {
            warning += " Rut,";
            bandera = false;
        }

        if (!string.IsNullOrEmpty(password))
        { ColaboradorLogin.password = password; }
        else 
        { 
            warning += " Ingrese su clave de acceso,";
            bandera = false;
        }

        return bandera;
    }

    public void Login()
    {

        if (valdiarLogin())
        {
            ApiController.Instance.LoginColaborador(ColaboradorLogin);
        }
        else
        {
            // This only runs after a failed check, so the text always ends in a comma here. For
            // example, "... : Rut," becomes "... : Rut.".
            warning = warning.Substring(0,warning.Length - 1);//Le quita la última letra, que en caso de haber más warnings sería la coma.
            warning += "."; //Le añado un punto en vez de la coma.
            Modal.Raise(warning);
        }
    }

    // Método para manejar el cambio en el toggle
    private void OnToggleValueChanged(bool isOn)
    {
        // Cambiar el tipo de contenido del campo de contraseña
        passwordInputField.contentType = isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;

        // Forzar actualización visual del campo de contraseña
        passwordInputField.ForceLabelUpdate();
    }

}
