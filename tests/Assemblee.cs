// Les fenêtres d'un test vivent sur un seul fil et dans un seul écran : les tests passent un à un.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
