/*
 * Applies brightness and contrast to a brush through a compiled pixel shader loaded from this
 * assembly's resources. The input brush goes to sampler register 0, Brightness to constant
 * register 1 and Contrast to constant register 2. The Contrast setter turns a 0–100 style value
 * into the factor the shader receives, and its getter returns that factor rather than the value
 * that was set.
 */
using ZalnoVex.AnalysisApplication.Localization;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ZalnoVex.AnalysisApplication.Common;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public class ContrastBrightnessEffect : ShaderEffect
    {
        /// <summary>
        /// The pack URI is built from the assembly's own name, so the shader file resolves inside
        /// this assembly whichever application hosts the effect; each instance creates its own
        /// PixelShader.
        /// </summary>
        private PixelShader m_shader = new PixelShader() { UriSource = new Uri(@"pack://application:,,,/" + Assembly.GetAssembly(typeof(ContrastBrightnessEffect)).GetName().Name + ";component/Source/CustomEffects/image_effects.ps", UriKind.RelativeOrAbsolute) };

        public ContrastBrightnessEffect()
        {
            // The shader must be assigned before the UpdateShaderValue calls, or the registered
            // defaults would not reach the shader registers until the first change.
            this.PixelShader = m_shader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BrightnessProperty);
            UpdateShaderValue(ContrastProperty);
        }

        /// <summary>
        /// Removes the local values, so Brightness and Contrast go back to their registered default
        /// of 0.
        /// </summary>
        public void Clear()
        {
            this.ClearValue(InputProperty);
            this.ClearValue(BrightnessProperty);
            this.ClearValue(ContrastProperty);
        }
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty(
                "Input", typeof(ContrastBrightnessEffect), 0);

        public Brush Input
        {
            get { return ((Brush)(this.GetValue(InputProperty))); }
            set { this.SetValue(InputProperty, value); }
        }


        public static readonly DependencyProperty BrightnessProperty =
                                      DependencyProperty.Register("Brightness", typeof(float), typeof(ContrastBrightnessEffect),
                                      new UIPropertyMetadata(0.0f, PixelShaderConstantCallback(1)));

        public float Brightness
        {
            get { return (float)this.GetValue(BrightnessProperty); }
            set { this.SetValue(BrightnessProperty, value); }
        }

        public static readonly DependencyProperty ContrastProperty =
                                     DependencyProperty.Register("Contrast", typeof(float), typeof(ContrastBrightnessEffect),
                                     new UIPropertyMetadata(0.0f, PixelShaderConstantCallback(2)));

        public float Contrast
        {
            get { return (float)this.GetValue(ContrastProperty); }
            set
            {
                // Values of 50 or more map to 1..11, for example 75 gives 1 + 10 * (150 - 100) /
                // 100 = 6; lower values map linearly to 0..1, for example 25 gives 0.5, so 50
                // gives the neutral factor 1.
                if (value >= 50)
                    this.SetValue(ContrastProperty, (float)(1.0 + 10.0 * (2.0 * value - 100.0) / 100.0));
                else
                    this.SetValue(ContrastProperty, (float)(value / 50.0));
            }
        }
    }
}
