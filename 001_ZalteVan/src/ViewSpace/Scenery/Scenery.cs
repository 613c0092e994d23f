#region Using Directives

using System;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Lighting;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineSharedClasses;
using ZalteVan.DORVADEX.Patterns.IPrototype;
using Lib;

#endregion // Using Directives


namespace ZalteVan.ViewSpace.Scenery
{
  /// <summary>
  /// One immobile model placed somewhere in the world.
  /// </summary>
  [Serializable, System.ComponentModel.Localizable( false ), System.Diagnostics.DebuggerDisplay( "ModelName = {ModelName}")]
  public class Scenery : IPrototype<Scenery>
  {
    #region Fields
    private Matrix m_WorldMatrix;
    private WorldCoord m_Position;
    private float m_Rotation;
    private float m_Scale;
    #endregion // Fields
    #region Properties
    /// <summary>
    /// The 3D model transform.
    /// </summary>
    public Matrix WorldMatrix
    {
      get
      {
        return m_WorldMatrix;
      }
      private set
      {
        m_WorldMatrix = value;
      }
    }
    /// <summary>
    /// The model's file name for loading.
    /// </summary>
    public string ModelName { get; set; }
    /// <summary>
    /// The model's current position.
    /// </summary>
    public WorldCoord Position
    {
      get
      {
        return m_Position;
      }
      set
      {
        m_Position = value;
        UpdateWorldMatrix();
      }
    }
    /// <summary>
    /// The model's current rotation.
    /// </summary>
    public float Rotation
    {
      get
      {
        return m_Rotation;
      }
      set
      {
        m_Rotation = value;
        UpdateWorldMatrix();
      }
    }
    /// <summary>
    /// The scale of this model. 1.0 by default.
    /// </summary>
    public float Scale
    {
      get
      {
        return m_Scale;
      }
      set
      {
        m_Scale = value;
        UpdateWorldMatrix();
      }
    }
    /// <summary>
    /// Associated model & transforms (used instead of ModelName parameter if set).
    /// </summary>
    public SuperModel SuperModel { get; set; }
    /// <summary>
    /// If positive, shows a UI piece here.
    /// </summary>
    public int PiecesHere { get; set; }
    /// <summary>
    /// Represents usage in map navigation.
    /// </summary>
    public MapViewAssociation MapViewAssociation { get; set; }
    /// <summary>
    /// If non-zero the item will automatically spin by this angle (Radians) during Update.
    /// </summary>
    public float YSpin { get; set; }
    #endregion // Properties
    #region Methods

    #region Public: Constructor
    /// <summary>
    /// Creates scenery from a named model at a position.
    /// </summary>
    /// <param name="modelName">Which model to use.</param>
    public Scenery( string modelName, WorldCoord position, ModelManager modelManager )
    {
      ModelName = modelName;
      Position = position;
      Rotation = 0f;
      Scale = 1f;
      SuperModel = modelManager.FindModel( ModelName );
    }
    #endregion // Public: Constructor

    #region Public: Update and Draw
    /// <summary>
    /// Update this instance given the game time.
    /// </summary>
    public void Update( GameTime gameTime )
    {
      Rotation += YSpin;
    }

    /// <summary>
    /// Draw the model using the specified parameters.
    /// </summary>
    public void Draw( ModelSpace.Map.LineOfSight los, GraphicsDevice device, Effect useEffect, GameTime gameTime, QuakeCamera fpsCam, 
      TeamName? visTeam, PlayerName? visPlayer, Vector3 lightDirection )
    {
      // Make sure we have a model.
      Model model = SuperModel.Model;
      if ( model == null )
        return;
      // Ready to see the model now.
      Vector3 lightDirection2 = Vector3.Transform( lightDirection, Matrix.CreateRotationY( 0f + MathHelper.ToRadians( LightManager.Instance.LightData.Light2AngleDegrees ) ) );
      // Only the allowed team and player may see this.
      if ( MapViewAssociation != null )
      {
        if ( MapViewAssociation.TeamViewLimitation.HasValue && MapViewAssociation.TeamViewLimitation.Value != visTeam )
          return;
        if ( MapViewAssociation.PlayerViewLimitation.HasValue && MapViewAssociation.PlayerViewLimitation.Value != visPlayer )
          return;
      }
      // Get transforms from xml.
      Matrix[] transforms = SuperModel.ModelTransforms ?? new Matrix[model.Bones.Count];
      model.CopyAbsoluteBoneTransformsTo( transforms );
      // Backup the old cull mode & force a new one.
      CullMode oldCull = device.RenderState.CullMode;
      if ( SuperModel.TriangleCulling )
        device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
      else
        device.RenderState.CullMode = CullMode.None;
      if ( SuperModel.AlphaBlend || PiecesHere > 0)
      {
        device.RenderState.AlphaBlendEnable = true;
        device.RenderState.AlphaTestEnable = false;
        device.RenderState.SourceBlend = Blend.SourceAlpha;
        device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;        
      }
      else
      {
        device.RenderState.AlphaBlendEnable = false;
        device.RenderState.SourceBlend = Blend.One;
        device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        device.RenderState.AlphaTestEnable = true;
        device.RenderState.ReferenceAlpha = 5;
      }
      // If we have effects, iterate.
      if ( useEffect != null )
      {
        useEffect.Begin();
        foreach ( ModelMesh mesh in model.Meshes )
          foreach ( EffectPass pass in useEffect.CurrentTechnique.Passes )
          {
            pass.Begin();
            mesh.Draw();
            pass.End();
          }
        useEffect.End();
      }
      else
      {
        Vector4 lightColor = LightManager.Instance.LightData.SceneryLightColor;
        Vector4 ambientColor = LightManager.Instance.LightData.SceneryAmbientColor;
        float shininess = LightManager.Instance.LightData.SceneryShininess;
        float specularPower = LightManager.Instance.LightData.ScenerySpecularPower;
        foreach ( ModelMesh mesh in model.Meshes )
        {
          foreach ( Effect effect in mesh.Effects )
          {
            if ( effect.GetType() == typeof( BasicEffect ) )
            {
              BasicEffect be = effect as BasicEffect;
              if ( PiecesHere > 0 )
              {
                be.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                be.GraphicsDevice.RenderState.ReferenceAlpha = 0;
                be.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                be.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                be.Alpha = 0.5f;
              }
              else
                be.Alpha = 1.0f;
              be.EnableDefaultLighting();
              be.World = transforms[mesh.ParentBone.Index] * m_WorldMatrix;
              be.View = fpsCam.ViewMatrix;
              be.Projection = fpsCam.ProjectionMatrix;
            }
            else
            {
              if ( PiecesHere > 0 )
                effect.Parameters["xAlpha"].SetValue( 0.5f );
              else
                effect.Parameters["xAlpha"].SetValue( 0 );
              Matrix xl = transforms[mesh.ParentBone.Index];
              effect.Parameters["LightPosition"].SetValue( -lightDirection * 1000f );
              effect.Parameters["LightPosition2"].SetValue( -lightDirection2 * 1000f );
              effect.Parameters["LightColor"].SetValue(lightColor);
              effect.Parameters["AmbientLightColor"].SetValue( ambientColor );
              effect.Parameters["Shininess"].SetValue( shininess );
              effect.Parameters["SpecularPower"].SetValue( specularPower );
              effect.Parameters["World"].SetValue( xl );
              effect.Parameters["View"].SetValue( fpsCam.ViewMatrix );
              effect.Parameters["Projection"].SetValue( fpsCam.ProjectionMatrix );
              effect.Parameters["World"].SetValue( transforms[ mesh.ParentBone.Index ] * m_WorldMatrix );
              effect.Parameters["View"].SetValue( fpsCam.ViewMatrix );
              effect.Parameters["Projection"].SetValue( fpsCam.ProjectionMatrix );
            }
          } // end foreach effect
          mesh.Draw();
        } // end foreach mesh in model
      } // end else (no main effect)
      // Put things back how we found them.
      device.RenderState.CullMode = oldCull;
    }

    
    private void UpdateWorldMatrix()
    {
      m_WorldMatrix = Matrix.CreateScale( Scale ) * Matrix.CreateRotationY( Rotation );
      this.m_WorldMatrix *= Matrix.CreateTranslation( ( Vector3 )this.Position );
    }
    #endregion // Public: Update and Draw
    #region IPrototype implementation
    Scenery IPrototype<Scenery>.Clone()
    {
      return this.MemberwiseClone() as Scenery;
    }
    #endregion // IPrototype implementation
    #endregion // Methods
  } // end class Scenery
}
