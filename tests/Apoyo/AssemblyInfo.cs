// El motor (stand-in de Unity) es de un solo hilo: las pruebas no corren en paralelo.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
