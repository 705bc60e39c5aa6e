using ModuleDiagnostic.Views;
using ModuleDiagnostic.Views.ViewResources.UiElements.Expanders;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ModuleDiagnostic
{
    // Define o gerenciador de caixas de diagnóstico (UIs)
    // Toda esta classe foi projetada na tentativa de modularizar
    // as caixas UIs de diagnósticos, pois havia muitas subcaixas
    // UIs hierarquizadas para acesso dos detalhes de um determinado
    // UI de diagnóstico, numa tentativa de simplificar o acesso
    // as propriedades dos UI.
    public class DiagBoxManager
    {
        // Define a página hospedeira do UI de diagnóstico
        private readonly Page View;

        // Define o módulo de diagnóstico logico (back end)
        private readonly GenericDiagnostic BackendModule;

        // Define o módulo de diagnóstico gráfico (UI)
        private readonly GenericDiagnosticBox UIModule;

        // Esta função serve para obter o módulo back end do diagnóstico
        public GenericDiagnostic getBackendModule() => BackendModule;

        // Esta função serve para obter o módulo UI do diagnóstico
        public GenericDiagnosticBox getUIModule() => UIModule;

        // Define a lista de sub UIs de diagnóstico
        private readonly List<GenericDiagnostic> SubModulesList = [];

        // Define a lista de sub UIs de diagnóstico concluidas
        private readonly List<GenericDiagnostic> FinishedSubModulesList = [];

        // Define a lista de nomes das sub UIs de diagnóstico concluidas
        private readonly List<string> FinishedSubModulesListName = [];

        // Flag se o nivel de audio de saída foi definido ou já definido
        private bool IsAudioOutputLevelSet = false;

        // Flag se o diálogo de resultado de audio está sendo exibido
        private bool ShowingUserDialogAskResult = false;

        // Estes são atributos de estados internos
        public int CurrentSubStep { get; set; } = 0;
        /// <summary>
        /// For the audio boxes SubSteps is the selected device count times the step count of the
        /// backend's first sub-module, for example 3 devices × 5 steps = 15. CurrentSubStep is the
        /// backend's overall current step. For the battery and default boxes both values come
        /// straight from the backend progress. Every update overwrites them, so anything set from
        /// outside lasts only until the next tick. First() throws InvalidOperationException if the
        /// backend exposes no sub-module.
        /// </summary>
        public int SubSteps { get; set; } = 0;

        // Este é o construtor da Classe
        // DiagnosticModule: é o módulo back end
        // View: é a página hospedeira da UI do diagnóstico
        // diagnosticContainer: é o local que dentro da página
        // que é destinado a hospedar os UIs de diagnósticos
        public DiagBoxManager(GenericDiagnostic DiagnosticModule, Page View,
                              StackPanel diagnosticContainer)
        {
            // Define o back end do diagnóstico
            BackendModule = DiagnosticModule;

            // Define a página hospedeira
            this.View = View;

            // Faz uma cópia referencial, da lista de sub módulos
            // de UI
            SubModulesList = BackendModule.GetUIExposedSubModule();

            // Caso o módulo seja para a entrada de Audio então vai usar um UI específico
            if (BackendModule.GetType() == typeof(AudioIn))
            {
                // Cria uma nova instância do UI de diagnóstico de entrada de audio
                UIModule = new ModuleDiagnostic.Views.ViewResources.UiElements.Expanders.DiagnosticBoxAudioIn();

                // Chama a função que cria visualmente o UI de diagnóstico de entrada de audio
                ((DiagnosticBoxAudioIn)UIModule).CreateDiagnosticBox(View, diagnosticContainer, (AudioIn)DiagnosticModule);
            }
            // Caso o módulo seja para a saída de Audio então vai usar um UI específico
            else if (BackendModule.GetType() == typeof(AudioOut))
            {
                // Cria uma nova instância do UI de diagnóstico de saída de audio
                UIModule = new ModuleDiagnostic.Views.ViewResources.UiElements.Expanders.DiagnosticBoxAudioOut();

                // Chama a função que cria visualmente o UI de diagnóstico de saída de audio
                ((DiagnosticBoxAudioOut)UIModule).CreateDiagnosticBox(View, diagnosticContainer, (AudioOut)DiagnosticModule);
            }
            // Caso o módulo seja para bateria então vai usar um UI específico
            else if (BackendModule.GetType() == typeof(Battery))
            {
                // Cria uma nova instância do UI de diagnóstico de bateria
                UIModule = new DiagnosticBoxBattery();

                // Chama a função que cria visualmente o UI de diagnóstico de bateria
                ((DiagnosticBoxBattery)UIModule).CreateDiagnosticBox(View, diagnosticContainer, (Battery)DiagnosticModule);
            }
            // Caso o módulo seja para Rede Ethernet (cabeada) então vai usar um UI genérico
            else if (BackendModule.GetType() == typeof(Wired))
            {
                // Cria uma nova instância do UI de diagnóstico genérico
                UIModule = new DiagnosticBox();

                // Chama a função que cria visualmente o UI de diagnóstico da forma mais genérica possivel
                ((DiagnosticBox)UIModule).CreateDiagnosticBox(View, diagnosticContainer, DiagnosticModule);
            }
            // Caso o módulo seja para outro qualquer então vai usar um UI mais genérico
            else
            {
                // Cria uma nova instância do UI de diagnóstico genérico
                UIModule = new DiagnosticBox();

                // Chama a função que cria visualmente o UI de diagnóstico da forma mais genérica possivel
                ((DiagnosticBox)UIModule).CreateDiagnosticBox(View, diagnosticContainer, DiagnosticModule);
            }

            // Faz a animação de aparição do UI
            FadeAnimation.FadeIn(UIModule.GetThisElement());
        }

        // Esta função serve para resetar todos os UIs de diagnósticos gerenciados
        public virtual void Reset()
        {
            // Limpa a lista de sub módulos finalizados
            FinishedSubModulesList.Clear();

            // Limpa a lista de sub módulos finalizados por nome
            FinishedSubModulesListName.Clear();

            // Chama a função que reseta o back end do diagnóstico
            BackendModule.Reset();

            // Chama a função que reseta o UI do diagnóstico
            UIModule.Reset();

            // Reseta as flags locais de estado internas
            ShowingUserDialogAskResult = false;
            // Both flags are cleared so the next run reads the output level again and can show the
            // result dialog again. Clearing the two finished lists before the backend reset puts
            // the audio boxes back into their running branch, where the device checkboxes are
            // disabled again.
            IsAudioOutputLevelSet = false;
        }

        // Esta função serva para atualizar o status dos UIs de diagnósticos
        public void UpdateUIComponents()
        {
            // The match is on the exact runtime type, so a subclass of one of these boxes would
            // fall through to the default branch. The constructor chooses the box from the backend
            // type. Wired and every other backend get a plain DiagnosticBox and are handled by the
            // default branch.
            switch (UIModule.GetType())
            {
                // Caso o UI seja o da entrada de audio
                case Type t when t == typeof(DiagnosticBoxAudioIn):

                    // Chama a função que faz a atualização do UI de diagnóstico de entrada de audio
                    UpdateUIComponents_DiagnosticBoxAudioIn();
                    // The input box counts as complete when every selected input device name
                    // appears in FinishedSubModulesListName. With no input device selected, All()
                    // is true at once, so the box goes straight to its final status and the
                    // checkboxes are re-enabled. Every sub-module of this backend must be an
                    // AudioInExec, or the cast in the loop throws InvalidCastException.
                    break;

                // Caso o UI seja o da saída de audio
                case Type t when t == typeof(DiagnosticBoxAudioOut):

                    // Chama a função que faz a atualização do UI de diagnóstico de saída de audio
                    UpdateUIComponents_DiagnosticBoxAudioOut();
                    // The output box uses the same completion rule with the selected output
                    // devices, and its sub-modules must be AudioOutExec. Matching is by name, so
                    // two selected devices sharing one name are both satisfied as soon as the
                    // first finishes.
                    break;

                // Caso o UI seja o da bateria
                case Type t when t == typeof(DiagnosticBoxBattery):

                    // Chama a função que faz a atualização do UI de diagnóstico de bateria
                    UpdateUIComponents_DiagnosticBoxBattery();
                    // ScanBatteryInfo and UpdateBatteryStatusInfo run on every tick whatever the
                    // battery test state is. If no sub-module is exactly a BatteryDiagnostic, only
                    // that info refresh and the step counters are updated.
                    break;

                default:

                    // Chama a função que faz a atualização dos UIs de diagnósticos genéricos
                    UpdateUIComponents_default();
                    break;
            }
        }

        // Esta função serve para atualizar o UI de entrada de audio
        private void UpdateUIComponents_DiagnosticBoxAudioIn()
        {
            // Faz um cast para o UI de diagnóstico de entrada de audio
            DiagnosticBoxAudioIn uiModule =
                                 (DiagnosticBoxAudioIn)UIModule;

            // Checa se o back end do diagnóstico para finalizou
            // a execução ou não
            bool AllSubModulesWasFinished =
                 AudioDataShare.SelectedInputDevices.All
                 ((string device) => FinishedSubModulesListName.Contains(device));

            // Caso o back end não tenha terminado a execução
            // vai continuar atualizando o UI
            if (!AllSubModulesWasFinished)
            {
                // Atualiza o numero total de passos dos sub módulos dos UIs
                // de entrada de audio
                SubSteps = AudioDataShare.SelectedInputDevices.Count *
                           BackendModule.GetSubModule().First().GetProgress().Steps;

                // Atualiza o passo atual dos sub módulos dos UIs
                // de entrada de audio
                CurrentSubStep = BackendModule.GetProgress().CurrentStep;

                // Faz o progresso de entrada de audio definir para suportar mais dados
                // com os valores corretos
                uiModule.SetAudioStatus(SubSteps, CurrentSubStep);

                // Desabilita todos os checkbox para que o usuário
                // não tenha a possibiliade de mexer ou deselecionar
                // com um teste de audio em execução
                DiagnosticBoxAudioIn.DisableControlCheckBoxes();

                // Faz um loop através de cada sub UI de diagnóstico de entrada de audio
                foreach (GenericDiagnostic SubModule in SubModulesList)
                {
                    // Chama a função para fazer a atualização de cada sub UI de diagnóstico de entrada de audio
                    UpdateUIComponents_DiagnosticBoxAudio_AudioIn((AudioInExec)SubModule);
                }
            }
            // Caso tenha terminado a execução
            else
            {
                // Atualiza os UIs de entrada de audio para o estado de concluido
                uiModule.SetFinalStatus();

                // Habilita novamente todos os checkbox para que o usuário
                // depois do uso de um teste de audio em execução tenha a
                // habilidade novamente de selecionar
                DiagnosticBoxAudioIn.EnableControlCheckBoxes();
            }
        }

        // Esta função serve para atualizar o UI de saída de audio
        private void UpdateUIComponents_DiagnosticBoxAudioOut()
        {
            // Faz um cast para o UI de diagnóstico de saída de audio
            DiagnosticBoxAudioOut uiModule =
                                  (DiagnosticBoxAudioOut)UIModule;

            // Checa se o back end do diagnóstico para finalizou
            // a execução ou não
            bool AllSubModulesWasFinished =
                 AudioDataShare.SelectedOutputDevices.All
                 ((string device) => FinishedSubModulesListName.Contains(device));

            // Caso o back end não tenha terminado a execução
            // vai continuar atualizando o UI
            if (!AllSubModulesWasFinished)
            {
                // Atualiza o numero total de passos dos sub módulos dos UIs
                // de saída de audio
                SubSteps = AudioDataShare.SelectedOutputDevices.Count *
                           BackendModule.GetSubModule().First().GetProgress().Steps;

                // Atualiza o passo atual dos sub módulos dos UIs
                // de saída de audio
                CurrentSubStep = BackendModule.GetProgress().CurrentStep;

                // Faz o progresso de saída de audio definir para suportar mais dados
                // com os valores corretos
                uiModule.SetAudioStatus(SubSteps, CurrentSubStep);

                // Desabilita todos os checkbox para que o usuário
                // não tenha a possibiliade de mexer ou deselecionar
                // com um teste de audio em execução
                DiagnosticBoxAudioOut.DisableControlCheckBoxes();

                // Faz um loop através de cada sub UI de diagnóstico de saída de audio
                foreach (GenericDiagnostic SubModule in SubModulesList)
                {
                    // Chama a função para fazer a atualização de cada sub UI de duagnóstico de saída de audio
                    UpdateUIComponents_DiagnosticBoxAudio_AudioOut((AudioOutExec)SubModule);
                }
            }
            // Caso tenha terminado a execução
            else
            {
                // Atualiza os UIs de saída de audio para o estado de concluido
                uiModule.SetFinalStatus();

                // Habilita novamente todos os checkbox para que o usuário
                // depois do uso de um teste de audio em execução tenha a
                // habilidade novamente de selecionar
                DiagnosticBoxAudioOut.EnableControlCheckBoxes();
            }
        }

        // Esta função serve para atualizar o UI de bateria
        private void UpdateUIComponents_DiagnosticBoxBattery()
        {
            // Faz um cast para o UI de diagnóstico de bateria
            DiagnosticBoxBattery uiModule =
                                 (DiagnosticBoxBattery)UIModule;

            // Variavel que recebe o módulo especifico de bateria
            BatteryDiagnostic? batteryModule = null;

            // Realiza uma varredura de informação sobre a bateria
            BatteryDataShare.ScanBatteryInfo();

            // Atualiza o UI de diagnóstico de bateria
            uiModule.UpdateBatteryStatusInfo();

            // Atualiza o passo atual do diagnóstico
            CurrentSubStep = BackendModule.GetProgress().CurrentStep;

            // Atualiza o numero de passos do diagnóstico
            SubSteps = BackendModule.GetProgress().Steps;

            // Faz um loop pelos sub módulos
            foreach (GenericDiagnostic subModule in SubModulesList)
            {
                // Checando se o tipo do sub módulo é o de bateria
                if (subModule.GetType() == typeof(BatteryDiagnostic))
                {
                    // Converte o tipo do sub módulo para o específico de bateria
                    batteryModule = (BatteryDiagnostic)subModule;

                    // Sai do loop
                    break;
                }
            }

            // Caso o modulo da bateria tenha sido convertido com sucesso
            if (batteryModule != null)
            {
                // Testa o estado atual de execução da bateria
                switch (batteryModule.GetRunningState())
                {
                    // O diagnóstico está parado
                    case GenericDiagnostic.DiagnosticRunningState.Idle:
                        // Idle covers both a battery test that has not started and one whose
                        // result has already been recorded. The scan and status refresh above
                        // still run on every tick in this state.
                        break;

                    // O diagnóstico está rodando
                    case GenericDiagnostic.DiagnosticRunningState.Running:

                        // Torna o painel de teste de diagnóstico visivel atualmente
                        uiModule.UpdateBatteryTestVisibility(Visibility.Visible,
                                                             true);

                        // Atualiza o progresso visual
                        uiModule.UpdateProgressUI();
                        break;

                    // O diagnóstico está finalizado
                    case GenericDiagnostic.DiagnosticRunningState.Finished:

                        // Atualiza a UI para refletiro estado de completado
                        uiModule.SetTestCompletionUIToFinished();

                        // Obtém o código de resultado final do diagnóstico
                        DiagnosticResult.ResultCodes ModuleResultCode =
                                                     batteryModule.GetResult().GetResultCode();

                        // Atualiza a UI para refletiro e exibir o resultado final
                        uiModule.SetResult(ModuleResultCode,
                                           (ModuleResultCode ==
                                            DiagnosticResult.ResultCodes.DIAG_WARNING ?
                                            batteryModule.GetResult().GetWarningLogs() :
                                            batteryModule.GetResult().GetFailLogs()));

                        // Faz uma cópia da referencia da instância do sub módulo de bateria
                        FinishedSubModulesList.Add(batteryModule);

                        // Faz uma cópia da referencia do nome da instância do sub módulo de bateria
                        FinishedSubModulesListName.Add(batteryModule.GetName());

                        // Atualiza o estado atual do sub módulo de bateria
                        // back-end para ocioso
                        batteryModule.SetRunningState
                                     (GenericDiagnostic.DiagnosticRunningState.Idle);
                        // The state is now Idle, so the next tick takes the Idle case. This keeps
                        // the result and the two list entries from being added more than once for
                        // one finished run.
                        break;
                }
            }
        }

        // Esta função serve para atualizar o UI de saída de audio
        private void UpdateUIComponents_DiagnosticBoxAudio_AudioOut
                     (AudioOutExec audioModule)
        {
            // Faz um cast
            DiagnosticBoxAudioOut uiModule =
                                  (DiagnosticBoxAudioOut)UIModule;

            // Checa se o sub módulo está com a execução do teste de diagnóstico concluida
            // e verifica se os resultados do sub módulo já foi capturados ou não
            if (audioModule.GetResult().GetResultCode() !=
                DiagnosticResult.ResultCodes.DIAG_UNKNOWN &&
                !FinishedSubModulesList.Contains(audioModule))
            {
                // Obtém o resultado do UI para este sub módulo de diagnóstico de audio
                DiagnosticResult.ResultCodes result = audioModule.GetResult().GetResultCode();

                // Configura o resultado para o UI do sub módulo de diagnóstico de audio atual
                uiModule.SetResult(audioModule.GetName(), result,
                                   (result == DiagnosticResult.ResultCodes.DIAG_WARNING ?
                                   audioModule.GetResult().GetWarningLogs() :
                                   audioModule.GetResult().GetFailLogs()));

                // Atribui o módulo na lista de sub UIs de diagnóstico concluidos
                FinishedSubModulesList.Add(audioModule);

                // Atribui o nome do módulo na lista de sub UIs de diagnóstico concluidos
                FinishedSubModulesListName.Add(audioModule.GetName());
            }

            // Checa se o módulo back end ainda não foi concluido e está executando
            if (!(FinishedSubModulesList.Contains(audioModule)) &&
                audioModule.GetIsRunning())
            {
                // Quando o atual passo é o Prepara-se Para Ouvir o Som
                switch (audioModule.GetProgress().CurrentStep)
                {
                    // This switch runs only while the sub-module is running and its result has not
                    // been recorded. Once the result code leaves DIAG_UNKNOWN, the block above
                    // lists the module as finished and no step handling follows, including step 4.
                    // Steps are 0 prepare, 1 left channel, 2 right channel, 3 ask the user, 4
                    // collapse. Each step is re-entered on every tick for as long as the backend
                    // stays on it.
                    case 0:
                        // Expande a expander element do módulo atual
                        uiModule.GetAudioExpanderElement().IsExpanded = true;

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageAudioSession("Prepare-se para ouvir os sons...");

                        // Atualiza o nome do sub módulo de diagnóstico de audio atual em execução
                        uiModule.SetOutCurrentDeviceLabel(audioModule.GetName());
                        break;

                    // Quando o atual passo é o do  Teste de audio no Lado Esquerdo
                    case 1:
                        // Reseta a flag a fim de ficar apto a exibir novamente o painel de diálogo
                        // de definição do resultado
                        ShowingUserDialogAskResult = false;

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageAudioSession("Tocando no lado esquerdo");

                        // Mostra no icone a animação de tocando no lado esquerdo
                        uiModule.TurnOnLeftAudioAnimation();

                        // Caso o nivel de audio de saída não tenha sido definido
                        if (!IsAudioOutputLevelSet)
                        {
                            // Atualiza o nivel de audio de saída atual
                            uiModule.SetAudioOutputLevel(Audio.GetVolume(audioModule.GetName()));

                            // Altera a flag do nivel de audio de saída para definida
                            IsAudioOutputLevelSet = true;
                        }
                        // The output level is read only once per run, from whichever device
                        // reaches step 1 first. The flag is per manager, not per device, so later
                        // devices keep that value until Reset clears it.
                        break;

                    // Quando o atual passo é o do Teste de audio no Lado Direito
                    case 2:
                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageAudioSession("Tocando no lado direito");

                        // Desliga no icone a animação de tocando no lado esquerdo
                        uiModule.TurnOffLeftAudioAnimation();

                        // Mostra no icone a animação de tocando no lado direito
                        uiModule.TurnOnRightAudioAnimation();
                        // The left animation is switched off before the right one starts, so only
                        // one channel shows as playing at a time.
                        break;

                    // Quando o atual passo é o do Término do Teste de audio
                    case 3:
                        // Desliga no icone a animação de tocando no lado direito
                        uiModule.TurnOffRightAudioAnimation();

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageAudioSession("Tudo pronto!");

                        // Caso a caixa de diálogo não tenha sido exibida ainda
                        if (!ShowingUserDialogAskResult)
                        {
                            // Cria o painel para o diálogo para o usuário definir o resultado do diagnóstico
                            uiModule.CreateUserDialogAskResult(View, audioModule.GetName());

                            // Exibe o painel para o diálogo para o usuário definir o resultado do diagnóstico
                            uiModule.ShowUserDialogAskResult();

                            // Altera a flag para verdadeira
                            ShowingUserDialogAskResult = true;

                            // Reseta o nome do sub módulo de diagnóstico de audio atual em execução que antes estava sendo exibido
                            uiModule.ResetOutCurrentDeviceLabel();
                        }

                        // Caso o usuário tenha pedido para cancelar o teste de audio em execução
                        if (audioModule.IsCancelationRequested())
                        {
                            // Altera a flag do estado do dialogo para resultado da execução para falso
                            ShowingUserDialogAskResult = false;

                            // Fecha a caixa de dialogo do resultado que pode ser mostrado atualmente
                            uiModule.CloseUserDialogAskResult();
                        }
                        // Step 3 repeats on every tick while the user decides.
                        // ShowingUserDialogAskResult keeps the dialog from being created again on
                        // each pass. Step 1 of the next device clears the flag so that device gets
                        // its own dialog. A cancel request clears the flag and closes the dialog.
                        break;

                    // Quando todo o módulo back end de execução terminar de fato
                    case 4:
                        // Recolhe de volta o expander do UI do diagnóstico
                        uiModule.GetAudioExpanderElement().IsExpanded = false;
                        break;
                }
            }
        }

        // Esta função serve para atualizar o UI de entrada de audio
        private void UpdateUIComponents_DiagnosticBoxAudio_AudioIn
                     (AudioInExec audioModule)
        {
            // Faz um cast
            DiagnosticBoxAudioIn uiModule =
                                 (DiagnosticBoxAudioIn)UIModule;

            // Checa se o sub módulo está com a execução do teste de diagnóstico concluida
            // e verifica se os resultados do sub módulo já foi capturados ou não
            if (audioModule.GetResult().GetResultCode() !=
                DiagnosticResult.ResultCodes.DIAG_UNKNOWN &&
                !FinishedSubModulesList.Contains(audioModule))
            {
                // Obtém o resultado do UI para este sub módulo de diagnóstico de audio
                DiagnosticResult.ResultCodes result = audioModule.GetResult().GetResultCode();

                // Configura o resultado para o UI do sub módulo de diagnóstico de audio atual
                uiModule.SetResult(audioModule.GetName(), result,
                                   (result == DiagnosticResult.ResultCodes.DIAG_WARNING ?
                                   audioModule.GetResult().GetWarningLogs() :
                                   audioModule.GetResult().GetFailLogs()));

                // Atribui o módulo na lista de sub UIs de diagnóstico concluidos
                FinishedSubModulesList.Add(audioModule);

                // Atribui o nome do módulo na lista de sub UIs de diagnóstico concluidos
                FinishedSubModulesListName.Add(audioModule.GetName());
            }

            // Checa se o módulo back end ainda não foi concluido e está executando
            if (!(FinishedSubModulesList.Contains(audioModule)) &&
                audioModule.GetIsRunning())
            {
                // Quando o atual passo é o Prepara-se Para Gravar
                switch (audioModule.GetProgress().CurrentStep)
                {
                    // Input steps are 0 prepare, 1 record, 2 play back, 3 ask the user, 4
                    // collapse. As with output, nothing here runs once the module's result has
                    // been recorded.
                    case 0:
                        // Expande a expander element do módulo atual
                        uiModule.GetMicExpanderElement().IsExpanded = true;

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageMicSession("Prepare-se para gravar...");

                        // Atualiza o nome do sub módulo de diagnóstico de audio atual em execução
                        uiModule.SetInCurrentDeviceLabel(audioModule.GetName());

                        // Notifica o usuário sobre o microfone atual em teste
                        uiModule.NotifyUserMicPhoneTest();
                        // The notification opened at step 0 is closed at step 1, when recording
                        // starts.
                        break;

                    // Quando o atual passo é o do Teste de gravação ou Mic Audio On
                    case 1:
                        // Reseta a flag a fim de ficar apto a exibir novamente o painel de diálogo
                        // de definição do resultado
                        ShowingUserDialogAskResult = false;

                        // Fecha o notificação de aviso do microfone atual em execução
                        uiModule.CloseMicNotification();

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageMicSession("Gravando...");

                        // Mostra no icone a animação de gravando
                        uiModule.TurnOnMicAnimation();

                        // Caso o nivel de audio de saída não tenha sido definido
                        if (!IsAudioOutputLevelSet)
                        {
                            // Atualiza o nivel de audio de saída atual
                            uiModule.SetAudioOutputLevel(Audio.GetVolume(audioModule.GetName()));

                            // Altera a flag do nivel de audio de saída para definida
                            IsAudioOutputLevelSet = true;
                        }
                        // Like the output box, the level is set only once per run, from the first
                        // device that reaches step 1, until Reset clears the flag.
                        break;

                    // Quando o atual passo é o da Reprodução da gravação
                    case 2:
                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageMicSession("Reproduzindo...");

                        // Desliga no icone a animação de gravando
                        uiModule.TurnOffMicAnimation();
                        // The mic animation is switched on at step 1 and off here, so it shows
                        // only while recording.
                        break;

                    // Quando o atual passo é o do Término do Teste de audio
                    case 3:

                        // Atualiza a mensagem informando ao usuário
                        uiModule.SetMessageMicSession("Tudo pronto");

                        // Caso a caixa de diálogo não tenha sido exibida ainda
                        if (!ShowingUserDialogAskResult)
                        {
                            // Cria o painel para o diálogo para o usuário definir o resultado do diagnóstico
                            uiModule.CreateUserDialogAskResult(View, audioModule.GetName());

                            // Exibe o painel para o diálogo para o usuário definir o resultado do diagnóstico
                            uiModule.ShowUserDialogAskResult();

                            // Altera a flag para verdadeira
                            ShowingUserDialogAskResult = true;

                            // Reseta o nome do sub módulo de diagnóstico de audio atual em execução que antes estava sendo exibido
                            uiModule.ResetInCurrentDeviceLabel();
                        }

                        // Caso o usuário tenha pedido para cancelar o teste de audio em execução
                        if (audioModule.IsCancelationRequested())
                        {
                            // Altera a flag do estado do dialogo para resultado da execução para falso
                            ShowingUserDialogAskResult = false;

                            // Fecha a caixa de dialogo do resultado que pode ser mostrado atualmente
                            uiModule.CloseUserDialogAskResult();
                        }
                        // The dialog flag works as in the output box. It stops the dialog from
                        // being rebuilt on each tick at step 3, and step 1 of the next device
                        // clears it again.
                        break;

                    // Quando todo o módulo back end de execução terminar de fato
                    case 4:
                        // Recolhe de volta o expander do UI do diagnóstico
                        uiModule.GetMicExpanderElement().IsExpanded = false;
                        break;
                }
            }
        }

        // Esta função serve para atualizar os UIs de diagnósticos genéricos
        private void UpdateUIComponents_default()
        {
            // Faz um loop através de cada sub UI de diagnóstico
            foreach (GenericDiagnostic Module in SubModulesList)
            {
                // Caso o módulo esteja na lista de sub módulos finalizados continua para o próximo
                if (FinishedSubModulesList.Contains(Module) == true)
                    continue;

                // Faz a atualização dos componentes UIs de diagnósticos
                // para que correspondam ao estado atual do módulo de diagnóstico (back end)
                // que estiver em execução atualmente
                string SubModuleName = Module.GetDisplayName();
                // Modules already listed as finished are skipped above. A module is added to that
                // list only when isModuleFinished is true, so SetSubModuleResult runs once per
                // module until Reset clears the list.
                bool SubModuleStarted = Module.GetResult().isModuleStarted();
                // The overall backend progress is read again for each unfinished module. Within
                // one pass every module gets the same overall values.
                CurrentSubStep = BackendModule.GetProgress().CurrentStep;
                SubSteps = BackendModule.GetProgress().Steps;
                // SetStatus gets both the sub-module's own step and step count and the backend's
                // overall step and step count, so one box can show both levels of progress.
                UIModule.SetStatus(SubModuleName, SubModuleStarted,
                                   Module.GetProgress().CurrentStep,
                                   Module.GetProgress().Steps,
                                   CurrentSubStep, SubSteps);

                // Caso o UI UI do módulo de diagnóstico (back end) que estiver em execução
                // já terminou a execução então mostra os resultados e adiciona o back end finalizado na lista
                // de back end de módulos finalizados
                if (Module.GetResult().isModuleFinished() == true)
                {
                    // Faz a visualização do resultado do UI do back end do módulo finalizado que estiver em execução
                    UIModule.SetSubModuleResult(Module);

                    // Adiciona o módulo na lista de módulos finalizados
                    FinishedSubModulesList.Add(Module);
                }
            }
        }

        // Faz o botão de execução ficar desabilitado
        public void DisableRunButton()
        {
            UIModule.DisableRunButton();
        }

        // Faz o botão de execução alterar sua aparência e texto para certos estados de execução
        public void ChangeRunButton(bool IsRunning)
        {
            UIModule.ChangeRunButton(IsRunning);
        }

        // Faz o botão de execução adicionar um handler que é acionado quando
        // este botão é clicado
        public void AddButtonHandler(RoutedEventHandler handler)
        {
            // The manager is passed along with the handler, so the box can tie the click back to
            // this manager.
            UIModule.AddButtonHandler(handler, this);
        }

        // Faz o botão de execução ficar habilitado
        public void EnableRunButton()
        {
            UIModule.EnableRunButton();
        }
    }
}
